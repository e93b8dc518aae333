/*
 * Declares app and device identity values and a typed preferences store whose Get takes a default
 * value.
 */
namespace Zero.Games.Engine {
    public interface IAppInfo {
        string AppId {
            get;
        }

        int VersionNumber {
            get;
        }

        string VersionName {
            get;
        }

        string DeviceId {
            get;
        }
    }

    public interface IPreferences {
        T Get<T>(string key, T defaultValue);

        void Set<T>(string key, T value);
    }
}
