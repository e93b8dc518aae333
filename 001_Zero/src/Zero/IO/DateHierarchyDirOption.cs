/*
 * Four date levels for directories, with power-of-two values 1 to 8.
 */
namespace Zero.IO
{
    public enum DateHierarchyDirOption
    {
        Year =1,
        Quarter=2,
        Month=4,
        Day=8
    }
}
