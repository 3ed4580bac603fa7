namespace EvneRio
{
    /// <summary>
    /// Takes the place of the client service's start and state check (tests).
    /// </summary>
    public interface IEngineHook
    {
        void CallRPMStart();
        void CallRPMGetState();
    }
}
