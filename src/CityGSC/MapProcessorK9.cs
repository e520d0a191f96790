/*
 * Wraps a native map processor, plus its native request and image objects, for managed callers.
 * Creating a MapProcessorK9 builds the native processor and gives it a GCHandle back to this
 * instance. ParseRequest turns request text into a RequestK9 that owns a native request, and
 * ProcessRequest passes that request back to the processor and returns its bytes. CacheMap,
 * FreeCacheMap and DrawMap share one reader-writer lock, so several draws can run together but
 * changing the cache shuts them all out. A zero return from native code shows up as false or as a
 * MapProcessorK9Exception.
 */
using System;
using City.Server;
using ATL;

namespace City.Server
{
    [Serializable]
    public class MapProcessorK9Exception : Exception
    {
        public MapProcessorK9Exception(string message) : base(message) { }
        public MapProcessorK9Exception() { }
    }

    [Serializable]
    public partial class RequestK9 : System.MarshalByRefObject, System.IDisposable
    {
        /// <summary>
        /// Every string property dereferences this pointer, so the native request must stay alive
        /// for as long as the properties are read.
        /// </summary>
        internal unsafe CBaseSerialOper* _serialOper;

        private void DisposeManaged()
        {
            ReleaseNative();
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(System.Boolean disposing)
        {
            if (disposing)
                DisposeManaged();

            else
            {
                ReleaseNative();
            }
        }

        public unsafe string Code
        {
            get
            {
                // new string(char*) copies characters up to the first null, so each get returns a
                // fresh copy that does not follow later changes to the native buffer.
                return new string(_serialOper->Code);
            }
        }

        public unsafe string UserID
        {
            get
            {
                return new string(_serialOper->UserID);
            }
        }

        public unsafe string IPAddr
        {
            get
            {
                return new string(_serialOper->IPAddr);
            }
        }

        public unsafe string UserName
        {
            get
            {
                return new string(_serialOper->UserName);
            }
        }

        public unsafe string Password
        {
            get
            {
                return new string(_serialOper->Password);
            }
        }

        public unsafe string MapName
        {
            get
            {
                return new string(_serialOper->MapName);
            }
        }

        public unsafe string IOString
        {
            get
            {
                return new string(_serialOper->IOString);
            }
        }

        public unsafe string URL
        {
            get
            {
                return new string(_serialOper->URL);
            }
        }

        /// <summary>
        /// Takes over the native request that ParseRequest allocated; the caller no longer frees
        /// it.
        /// </summary>
        internal unsafe RequestK9(CBaseSerialOper* serialOper)
        {
            _serialOper = serialOper;
        }
    }
    public partial class DrawMapResult : System.IDisposable
    {
        /// <summary>
        /// Null when the instance wraps an existing managed bitmap, since there is then no native
        /// image behind it.
        /// </summary>
        internal unsafe CImage* _image;
        internal System.Drawing.Bitmap _managed;

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(System.Boolean disposing)
        {
            if (disposing)
                DisposeManaged();

            else
            {
                ReleaseNative();
            }
        }

        public System.Drawing.Bitmap Managed
        {
            get
            {
                return _managed;
            }
        }

        internal unsafe DrawMapResult(System.Drawing.Bitmap managed)
        {
            _image = null;
            _managed = managed;
        }

        internal unsafe DrawMapResult(CImage* _image)
        {
            this._image = _image;
            // Reads the native image header as 32-bit slots: slot 3 is the width, 4 the height, 5
            // the stride, and 2 the pixel address. For example, width 800 in 32bpp gives a stride
            // of 3200 bytes, which is 800 × 4.
            var width = *(((System.Int32*)_image) + 3);
            var height = *(((System.Int32*)_image) + 4);
            var stride = *(((System.Int32*)_image) + 5);

            var ptr = new System.IntPtr(*(((System.Int32*)_image) + 2));

            // This Bitmap constructor does not copy the pixels; it draws into the native buffer,
            // so the CImage must outlive _managed.
            _managed = new System.Drawing.Bitmap
            (
                width,
                height,
                stride,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb,
                ptr
            );
        }
    }

    /// <summary>跟踪类型</summary>
    public enum TraceTypeK9 : byte
    {
        /// <summary>调试信息</summary>
        Debug = 64,
        /// <summary>提示消息</summary>
        Info = 32,
        /// <summary>错误信息</summary>
        Error = 4,
        /// <summary>信息详尽</summary>
        Verbose = 128,
        /// <summary>正常但重要</summary>
        Notice = 16,
        /// <summary>警告</summary>
        Warn = 8,
        /// <summary>致命</summary>
        Fatal = 2,
        /// <summary>关闭</summary>
        Off = 1,
        /// <summary>未定义</summary>
        Undefined = 0
    }

    /// <summary>错误代码</summary>
    public enum ErrorCodeK9
    {
        /// <summary>无效请求</summary>
        ErrInvalidRequest = 0,
        /// <summary>序列化异常</summary>
        ErrXmlSerialize = 2,
        /// <summary>反序列化请求异常</summary>
        ErrXmlDeserialize = 3,
        /// <summary>服务器已经启动</summary>
        ErrServerLanched = 4,
        /// <summary>关键字检索错误</summary>
        ErrGisOprExcp = 5,
        /// <summary>地图属性错误</summary>
        ErrMapName = 6,
        /// <summary>服务器忙</summary>
        ErrServerBusy = 1,
        /// <summary>未找到</summary>
        NOT_FOUND_ERROR = 7,
    }

    //定义跟踪事件回调句柄
    //       text    跟踪文本
    //       type    跟踪的类型
    public delegate void TraceHandlerK9(string text, TraceTypeK9 type);

    public class MapProcessorK9 : System.IDisposable
    {
        /// <summary>
        /// Native processor owned by this instance; it is set to null once destroyed, so a repeated
        /// release skips it.
        /// </summary>
        internal unsafe CMapProcessorK9* _mapProcessorK9;

        /// <summary>
        /// Readers are DrawMap calls; writers are CacheMap and FreeCacheMap.
        /// </summary>
        internal System.Threading.ReaderWriterLock _cacheLock;
        /// <summary>
        /// Its IntPtr is stored in the native object so native callbacks can find this instance;
        /// the handle keeps the instance reachable until DisposeManaged frees it.
        /// </summary>
        internal System.Runtime.InteropServices.GCHandle _gcHandleThis;


        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(System.Boolean disposing)
        {
            if (disposing)
                DisposeManaged();

            else
            {
                ReleaseNative();
            }
        }

        private TraceHandlerK9 _trace;
        /// <summary>跟踪消息事件</summary>
        public event TraceHandlerK9 Trace
        {
            // Synchronized locks on this instance, so concurrent add and remove calls cannot lose
            // a handler during the read-modify-write of Combine and Remove.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                _trace = (TraceHandlerK9)System.Delegate.Combine(_trace, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                _trace = (TraceHandlerK9)System.Delegate.Remove(_trace, value);
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected void raise_Trace(string text, TraceTypeK9 traceType)
        {
            // Copying to a local means a handler removed on another thread after the null check
            // cannot make the call hit null.
            TraceHandlerK9 handler = _trace;
            if (handler != null)
            {
                handler(text, traceType);
            }
        }

        /// <summary>
        /// 装载功能插件
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe bool LoadFuncPlugs()
        {
            // Native code returns an int where nonzero means success; U1 marshals the bool as one
            // byte.
            return _mapProcessorK9->LoadFuncPlugs() != 0;
        }

        public unsafe void BuildTraceAnalyCache()
        {
            _mapProcessorK9->BuildTraceAnalyCache();
        }

        /// <summary>
        /// 装载地图数据
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe bool LoadData(string mapNames)
        {
            return _mapProcessorK9->LoadData(mapNames) != 0;
        }

        /// <summary>
        /// If parsing fails, the native request is deleted before the throw; on success, ownership
        /// passes to the returned RequestK9.
        /// </summary>
        public unsafe RequestK9 ParseRequest(string requestText)
        {
            CBaseSerialOper* serialOper = CBaseSerialOper.New();
            if (_mapProcessorK9->ParseRequest(requestText, serialOper) == 0)
            {
                CBaseSerialOper.delete(serialOper);
                throw new MapProcessorK9Exception("无法解析请求");
            }
            return new RequestK9(serialOper);
        }

        public unsafe byte[] ProcessRequest(RequestK9 request)
        {
            // The request must come from ParseRequest and still hold its native object.
            return _mapProcessorK9->ProcessRequest(request._serialOper);
        }

        public unsafe void CacheMap(string mapName, bool huanyuan, bool highQuality)
        {
            // The writer lock waits, with no timeout, for running draws to finish and blocks new
            // ones, so the cache never changes in the middle of a draw.
            _cacheLock.AcquireWriterLock(System.Threading.Timeout.Infinite);
            try
            {
                if (_mapProcessorK9->CacheMap(mapName, huanyuan, highQuality) == 0)
                    throw new MapProcessorK9Exception("缓存地图失败: " + mapName);
            }
            finally
            {
                _cacheLock.ReleaseWriterLock();
            }
        }

        public unsafe void FreeCacheMap(string mapName)
        {
            // Takes the same exclusive lock as CacheMap, because freeing a cached map under a
            // running draw would pull the data away from it.
            _cacheLock.AcquireWriterLock(System.Threading.Timeout.Infinite);
            try
            {
                _mapProcessorK9->FreeCacheMap(mapName);
            }
            finally
            {
                _cacheLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// 用缓存绘制地图, 画在 canvas 上 (为 null 时新建 width x height 的位图)
        /// </summary>
        public unsafe System.Drawing.Bitmap DrawMap(string mapName, double xmin, double xmax, double ymin, double ymax,
            int width, int height, int dpi, int[] layerStates, System.Drawing.Bitmap canvas)
        {
            // width and height are used only when canvas is null; a supplied canvas keeps its own
            // size.
            var bitmap = canvas ?? new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // A reader lock lets several draws use the cache at once.
            _cacheLock.AcquireReaderLock(System.Threading.Timeout.Infinite);
            try
            {
                if (_mapProcessorK9->DrawMap(mapName, xmin, xmax, ymin, ymax, dpi, layerStates, bitmap) == 0)
                    throw new MapProcessorK9Exception("绘制地图失败: " + mapName);
                return bitmap;
            }
            catch
            {
                // Only a bitmap this method created is disposed on failure; a caller's canvas is
                // left to the caller.
                if (canvas == null)
                    bitmap.Dispose();
                throw;
            }
            finally
            {
                _cacheLock.ReleaseReaderLock();
            }
        }

        public unsafe MapProcessorK9()
        {
            _cacheLock = new System.Threading.ReaderWriterLock();

            // Allocates 304 bytes of raw memory, which Construct then initializes in place.
            CMapProcessorK9* memory = (CMapProcessorK9*)CMapProcessorK9.New(304u);
            bool constructed = false;
            CMapProcessorK9* created;
            try
            {
                created = memory != null ? CMapProcessorK9.Construct(memory) : null;
                constructed = true;
            }
            finally
            {
                // If Construct throws, constructed stays false, so the raw memory is freed and the
                // exception goes on to the caller.
                if (!constructed)
                    CMapProcessorK9.delete(memory);
            }

            _mapProcessorK9 = created;
            // Allocated only after the native object exists, so a failed construction leaves no
            // handle to free.
            _gcHandleThis = System.Runtime.InteropServices.GCHandle.Alloc(this);

            var ptrThis = System.Runtime.InteropServices.GCHandle.ToIntPtr(_gcHandleThis).ToPointer();
            // The handler and the stored handle pointer together give native code its way back
            // into this managed object.
            _mapProcessorK9->DecObjType = CMapProcessorK9.DecObjTypeHandler;
            _mapProcessorK9->cliThisPointer = ptrThis;
        }

        public void FillBackgroud(System.Drawing.Bitmap bitmap)
        {
            // Uses the same colour value as MakeTransparent, so a background filled here can later
            // be made transparent.
            CMapProcessorK9.FillBitmap(bitmap, 0xFFFEFEFE);
        }


        public void MakeTransparent(System.Drawing.Bitmap bitmap)
        {
            CMapProcessorK9.MakeBitmapTransparent(bitmap, 0xFFFEFEFE);
        }


        /// <summary>
        /// Same copy-then-invoke pattern as raise_Trace, open to callers inside the assembly.
        /// </summary>
        internal void OnTrace(System.String text, TraceTypeK9 traceType)
        {
            TraceHandlerK9 handler = _trace;
            if (handler != null)
            {
                handler(text, traceType);
            }
        }

        private unsafe void DisposeManaged()
        {
            // The IsAllocated check keeps a second Dispose from calling Free on a freed handle,
            // which would throw.
            if (_gcHandleThis.IsAllocated)
                _gcHandleThis.Free();

            if (_cacheLock != null)
            {
                _cacheLock = null;
            }
            {
                CMapProcessorK9* rthis = _mapProcessorK9;

                if (rthis != null)
                {
                    // Destruct runs before delete; clearing the field afterward makes a repeated
                    // call a no-op.
                    CMapProcessorK9.Destruct(rthis);
                    CMapProcessorK9.delete(rthis);
                    _mapProcessorK9 = null;
                }
            }

        }

        /// <summary>
        /// Used by Dispose(false); it touches only the native object and leaves managed members
        /// such as the GCHandle alone.
        /// </summary>
        private unsafe void ReleaseNative()
        {
            {
                CMapProcessorK9* rthis = _mapProcessorK9;

                if (rthis != null)
                {
                    CMapProcessorK9.Destruct(rthis);
                    CMapProcessorK9.delete(rthis);
                    _mapProcessorK9 = null;
                }
            }

        }

    }
}
