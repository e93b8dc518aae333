/*
 * Request environment whose tags and properties come entirely from MetaData.
 */
namespace Zero.Core.Kernel {
    internal class Environment : MetaData, IEnvironment { }
}
