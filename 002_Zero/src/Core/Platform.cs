namespace Zero.Core {

    public interface INamed {
        /// <summary>
        /// 命名
        /// </summary>
        string Name {
            get;
        }
    }

    public interface ITaggable {
        /// <summary>
        /// 贴标
        /// </summary>
        void Tag(string tag);

        bool IsTagged(string tag);

        /// <summary>
        /// 撕掉标签
        /// </summary>
        void RemoveTag(string tag);

        /// <summary>
        /// 所有的标签
        /// </summary>
        System.Collections.Generic.IList<string> Tags {
            get;
        }
    }

    public interface IMetaData : Core.ITaggable, Core.INamed {
        /// <summary>
        /// 拿全部的数据
        /// </summary>
        System.Collections.Generic.IDictionary<string, object> All {
            get;
        }
    }

    /// <summary>
    /// 平台无关
    /// </summary>
    public interface IPlatform {

        /// <summary>
        /// 睡觉
        /// </summary>
        void Sleep(int ms);
    }

    /// <summary>
    /// Each call to Get yields an instance; the bindings may call it once per resolve.
    /// </summary>
    public interface IProvider<T> {

        /// <summary>
        /// 取
        /// </summary>
        T Get();
    }

    /// <summary>
    /// 可启动的对象
    /// </summary>
    public interface IStartable {
        /// <summary>
        /// 启动起来
        /// </summary>
        void Start();
    }

}
