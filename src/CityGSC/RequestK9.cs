using ATL;

namespace City.Server
{
    public partial class RequestK9
    {
        /// <summary>
        /// Nulling the pointer after deleting makes repeat calls do nothing.
        /// </summary>
        private unsafe void ReleaseNative()
        {
            if (_serialOper != null)
            {
                CBaseSerialOper.delete(_serialOper);
                _serialOper = null;
            }
        }
    }
}
