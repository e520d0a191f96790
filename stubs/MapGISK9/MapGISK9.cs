// Stand-in for MapGIS's native K9 engine (CMapProcessorK9, ATL.CBaseSerialOper, ATL.CImage), the renderer that
// MapProcessorK9 (src/CityGSC/MapProcessorK9.cs) wraps. The real engine is not available here.
// This plain stand-in keeps the map names it is given, parses a request's XML into CBaseSerialOper's fields,
// answers a PwReturn that fails with ErrMapName for a map it did not load, remembers which maps are cached,
// draws a blank image in the background colour, and reports what it does through cliThisPointer to
// MapProcessorK9.OnTrace. It renders no map.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Xml;

namespace ATL
{
    public unsafe struct CBaseSerialOper
    {
        public fixed char Code[128];
        public fixed char UserID[128];
        public fixed char IPAddr[64];
        public fixed char UserName[128];
        public fixed char Password[128];
        public fixed char MapName[256];
        public fixed char IOString[8192];
        public fixed char URL[1024];

        public static CBaseSerialOper* New()
        {
            var serialOper = (CBaseSerialOper*)Marshal.AllocHGlobal(sizeof(CBaseSerialOper));
            *serialOper = default(CBaseSerialOper);
            return serialOper;
        }

        public static void delete(CBaseSerialOper* serialOper)
        {
            Marshal.FreeHGlobal((IntPtr)serialOper);
        }

        internal static void Copy(char* field, int size, string value)
        {
            int length = Math.Min(value.Length, size - 1);
            for (int i = 0; i < length; i++)
                field[i] = value[i];
            field[length] = '\0';
        }
    }

    public unsafe struct CImage
    {
        public int Reserved0;
        public int Reserved1;
        public int Bits;
        public int Width;
        public int Height;
        public int Stride;

        public static void delete(CImage* image)
        {
            Marshal.FreeHGlobal((IntPtr)image);
        }
    }
}

public unsafe struct CMapProcessorK9
{
    const int TraceError = 4, TraceInfo = 32, TraceDebug = 64;

    public IntPtr DecObjType;
    public void* cliThisPointer;
    IntPtr engine;

    class Engine
    {
        public HashSet<string> Maps = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> CachedMaps = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    Engine State
    {
        get { return (Engine)GCHandle.FromIntPtr(engine).Target; }
    }

    public static void* New(uint size)
    {
        return (void*)Marshal.AllocHGlobal((int)Math.Max(size, (uint)sizeof(CMapProcessorK9)));
    }

    public static void delete(void* memory)
    {
        if (memory != null)
            Marshal.FreeHGlobal((IntPtr)memory);
    }

    public static CMapProcessorK9* Construct(CMapProcessorK9* memory)
    {
        *memory = default(CMapProcessorK9);
        memory->engine = GCHandle.ToIntPtr(GCHandle.Alloc(new Engine()));
        return memory;
    }

    public static void Destruct(CMapProcessorK9* processor)
    {
        if (processor->engine != IntPtr.Zero)
            GCHandle.FromIntPtr(processor->engine).Free();
        processor->engine = IntPtr.Zero;
    }

    /// <summary>Hands a trace of the engine to the managed object behind cliThisPointer (its OnTrace).</summary>
    public static readonly IntPtr DecObjTypeHandler = GCHandle.ToIntPtr(GCHandle.Alloc(new Action<IntPtr, string, int>(OnDecObjType)));

    static void OnDecObjType(IntPtr cliThis, string text, int traceType)
    {
        object target = GCHandle.FromIntPtr(cliThis).Target;
        MethodInfo onTrace = target.GetType().GetMethod("OnTrace", BindingFlags.Instance | BindingFlags.NonPublic);
        onTrace.Invoke(target, new object[] { text, Enum.ToObject(onTrace.GetParameters()[1].ParameterType, traceType) });
    }

    void Trace(string text, int traceType)
    {
        if (DecObjType != IntPtr.Zero && cliThisPointer != null)
            ((Action<IntPtr, string, int>)GCHandle.FromIntPtr(DecObjType).Target)((IntPtr)cliThisPointer, text, traceType);
    }

    public int LoadFuncPlugs()
    {
        Trace("K9: 没有功能插件", TraceDebug);
        return 1;
    }

    public void BuildTraceAnalyCache()
    {
        Trace(string.Format("K9: 拓扑缓存 {0} 个地图", State.Maps.Count), TraceDebug);
    }

    public int LoadData(string mapNames)
    {
        Engine state = State;
        lock (state)
        {
            foreach (string name in mapNames.Split(','))
                if (name.Trim().Length > 0)
                    state.Maps.Add(name.Trim());
            Trace("K9: 已加载地图 " + string.Join(",", state.Maps), TraceInfo);
            return state.Maps.Count > 0 ? 1 : 0;
        }
    }

    public int ParseRequest(string requestText, ATL.CBaseSerialOper* serialOper)
    {
        var doc = new XmlDocument();
        try
        {
            doc.LoadXml(requestText);
        }
        catch (XmlException e)
        {
            Trace("K9: 请求不是有效的 XML: " + e.Message, TraceError);
            return 0;
        }
        ATL.CBaseSerialOper.Copy(serialOper->Code, 128, Element(doc, "opName"));
        ATL.CBaseSerialOper.Copy(serialOper->UserID, 128, Element(doc, "userID"));
        ATL.CBaseSerialOper.Copy(serialOper->IPAddr, 64, Element(doc, "IP"));
        ATL.CBaseSerialOper.Copy(serialOper->UserName, 128, Element(doc, "userName"));
        ATL.CBaseSerialOper.Copy(serialOper->Password, 128, Element(doc, "password"));
        ATL.CBaseSerialOper.Copy(serialOper->MapName, 256, Element(doc, "mapName"));
        ATL.CBaseSerialOper.Copy(serialOper->IOString, 8192, requestText);
        ATL.CBaseSerialOper.Copy(serialOper->URL, 1024, Element(doc, "URL"));
        return 1;
    }

    static string Element(XmlDocument doc, string name)
    {
        XmlNodeList nodes = doc.GetElementsByTagName(name);
        return nodes.Count > 0 ? nodes[0].InnerText : "";
    }

    public byte[] ProcessRequest(ATL.CBaseSerialOper* serialOper)
    {
        string mapName = new string(serialOper->MapName);
        string code = new string(serialOper->Code);
        Engine state = State;
        bool loaded;
        lock (state)
            loaded = state.Maps.Contains(mapName);
        Trace(string.Format("K9: 处理 {0} - {1}", mapName, code), TraceDebug);
        if (!loaded)
            return PwReturn(0, "ErrMapName", "地图未加载: " + mapName);
        return PwReturn(1, "", "");
    }

    static byte[] PwReturn(int flag, string code, string errmsg)
    {
        return Encoding.Default.GetBytes(string.Format("<PwReturn><flag>{0}</flag><code>{1}</code><errmsg>{2}</errmsg></PwReturn>",
            flag, SecurityElement.Escape(code), SecurityElement.Escape(errmsg)));
    }

    public int CacheMap(string mapName, bool huanyuan, bool highQuality)
    {
        Engine state = State;
        lock (state)
        {
            if (!state.Maps.Contains(mapName))
            {
                Trace("K9: 不能缓存未加载的地图 " + mapName, TraceError);
                return 0;
            }
            state.CachedMaps.Add(mapName);
        }
        Trace(string.Format("K9: 已缓存 {0} (还原: {1}, 高质量: {2})", mapName, huanyuan, highQuality), TraceInfo);
        return 1;
    }

    public int FreeCacheMap(string mapName)
    {
        Engine state = State;
        lock (state)
            return state.CachedMaps.Remove(mapName) ? 1 : 0;
    }

    public int DrawMap(string mapName, double xmin, double xmax, double ymin, double ymax, int dpi, int[] layerStates, Bitmap canvas)
    {
        Engine state = State;
        lock (state)
        {
            if (!state.CachedMaps.Contains(mapName))
            {
                Trace("K9: 地图未缓存 " + mapName, TraceError);
                return 0;
            }
        }
        FillBitmap(canvas, 0xFFFEFEFE);
        Trace(string.Format("K9: 绘制 {0} {1}x{2}", mapName, canvas.Width, canvas.Height), TraceDebug);
        return 1;
    }

    public static void FillBitmap(Bitmap bitmap, uint color)
    {
        using (Graphics graphics = Graphics.FromImage(bitmap))
            graphics.Clear(Color.FromArgb(unchecked((int)color)));
    }

    public static void MakeBitmapTransparent(Bitmap bitmap, uint color)
    {
        bitmap.MakeTransparent(Color.FromArgb(unchecked((int)color)));
    }
}
