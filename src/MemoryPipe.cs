using System.IO.MemoryMappedFiles;
using Jaldenex;

internal class MemoryPipe
{
    private readonly string Name;
    private System.Threading.Mutex mutex;

    private MemoryPipe(string name) => Name = name;

    /// <summary>
    /// Created with initial ownership requested, and kept in a field so it is not collected while
    /// the instance should stay held.
    /// </summary>
    public System.Threading.Mutex Get()
    {
        mutex = new System.Threading.Mutex(true, Name);
        return mutex;
    }

    public bool HaveAccess
    {
        get
        {
            try
            {
                using (System.Threading.Mutex myMutex = new System.Threading.Mutex(false, Name))
                {
                    // With a zero timeout this returns at once; an abandoned mutex throws and is
                    // reported as no access. A mutex taken here, abandoned or not, is given back.
                    try { if (!myMutex.WaitOne(0, true)) return false; }
                    catch (System.Threading.AbandonedMutexException) { myMutex.ReleaseMutex(); return false; }
                    myMutex.ReleaseMutex();
                    return true;
                }
            }
            catch {}
            return false;
        }
    }

    public static MemoryPipe Main = new MemoryPipe("Ixrelio");
    public static MemoryPipe Hooks = new MemoryPipe("IxrelioHooks");
    public static MemoryPipe Handler = new MemoryPipe("IxrelioHandler");
}
