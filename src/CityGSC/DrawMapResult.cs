using ATL;

namespace City.Server
{
    public partial class DrawMapResult
    {
        /// <summary>
        /// The bitmap can wrap the native image's pixels, so it is disposed before the native image
        /// is freed.
        /// </summary>
        private void DisposeManaged()
        {
            if (_managed != null)
            {
                _managed.Dispose();
                _managed = null;
            }
            ReleaseNative();
        }

        private unsafe void ReleaseNative()
        {
            if (_image != null)
            {
                CImage.delete(_image);
                _image = null;
            }
        }
    }
}
