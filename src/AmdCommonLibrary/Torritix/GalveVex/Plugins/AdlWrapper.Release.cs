using System;
using AmdDisplayLibrary;

namespace Torritix.GalveVex.Plugins;

public partial class AdlWrapper
{
    /// <summary>
    /// Destroys the ADL contexts this wrapper created, the newer one first.
    /// </summary>
    private void ReleaseAdl()
    {
        try
        {
            if (_adl2Context != IntPtr.Zero)
            {
                _log.Trace($"{nameof(AdlDelegator.ADL2_Main_Control_Destroy)} returns {AdlDelegator.ADL2_Main_Control_Destroy.Invoke(_adl2Context)}");
                _adl2Context = IntPtr.Zero;
            }

            if (_isAdCreated)
            {
                _log.Trace($"{nameof(AdlDelegator.ADL_Main_Control_Destroy)} returns {AdlDelegator.ADL_Main_Control_Destroy.Invoke()}");
            }
        }
        catch (Exception ex)
        {
            _log.Error("Failure while releasing the AMD ADL library.").Trace("exception: " + ex.Message);
        }

        _isAdCreated = false;
        _isAd2Created = false;
    }
}
