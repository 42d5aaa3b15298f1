/*
 * Pipe constants; COfcPipeClient.Connect passes PIP_CONNECITON_TIMEOUT, 20000 milliseconds, to
 * WaitNamedPipe.
 */
namespace libUtilCommon
{
    public struct OfcPipeConst
    {
        public const int PIP_INSTANCE_LIMIT = 0xfe;
        public const int PIP_BUFFER_SIZE_FOR_READ = 1024;
        public const int PIP_MEMORYSTRAM_DEFAULT_CAPACITY = 8192;
        public const int PIP_CONNECITON_TIMEOUT = 20000;

    }

}
