/*
 * Progress callback that is given input and output sizes as longs.
 */
namespace SevenZip
{
    /// <summary>Callback progress interface</summary>
    public interface ICodeProgress
    {
        void SetProgress(long inSize, long outSize);
    }
}
