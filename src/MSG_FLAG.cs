/*
 * Two integer message-mode flags: memory mode is 1 and file mode is 2.
 */
namespace libUtilCommon
{
    public struct MSG_FLAG
    {
        public const int MSG_FLAG_MEMORYMODE = 1;
        public const int MSG_FLAG_FILEMODE = 2;
    }
}
