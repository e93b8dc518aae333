/*
 * Settings screens the app can open; Wifi is the only one.
 */
namespace Zero.Games.Engine {
    public enum SystemSetting {
        Wifi,
    }
}
