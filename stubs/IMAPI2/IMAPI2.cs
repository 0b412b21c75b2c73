// Stand-in for the Windows disc-burning COM interop types (IMAPI2) that MelnoRix names.
// Declarations only, with the members the code uses; there is no COM and no disc recorder here.
namespace IMAPI2
{
    public delegate void DWriteEngine2_EventHandler(object sender, object progress);

    public interface DWriteEngine2Events
    {
        void Update(object sender, object progress);
    }

    public interface IDiscFormat2Data
    {
    }

    public interface IDiscFormat2DataEventArgs
    {
    }

    public enum IMAPI_BURN_VERIFICATION_LEVEL
    {
    }
}
