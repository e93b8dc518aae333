/*
 * Base application type that keeps the component container passed to Init for its subclasses.
 */
namespace Zero.Games.Engine.Components
{
    public class Application
    {
        protected IComponentContainer _container;

        public virtual void Init(IComponentContainer c)
        {
            _container = c;
        }
    }
}
