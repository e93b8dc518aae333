/*
 * Controller hooks for initialisation, activation and deactivation.
 */
namespace Zero.Games.Engine.Components {
    public interface IController {
        void Init();
        void Active();
        void UnActive();
    }
}
