namespace libUtilCommon
{
    /// <summary>
    /// Base of the named pipe client and server.
    /// </summary>
    public abstract class COfcBasePipe
    {
    }
}
