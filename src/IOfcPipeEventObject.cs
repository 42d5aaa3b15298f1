/*
 * Contract for a pipe event that gathers received bytes through AppendData, holds an OfcPipeState
 * and carries a caller-supplied object.
 */
namespace libUtilCommon
{
    public interface IOfcPipeEventObject
    {
        byte[] GetBuffer();
        int GetBufferSize();
        bool IsEventCompleted();
        InternalOfcPipeServer GetPipeSrvInstance();
        void AppendData(byte[] buffer, int offset, int count);
        void SetEventState(OfcPipeState state);
        byte[] GetReceiveData();
        long GetReceiveDataSize();
        object GetUserObject();
    }
}
