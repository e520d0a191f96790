/*
 * MapSession hosts one map worker process. Start launches citygsp.exe from the application folder
 * with the session id. Stop, Kill and Restart bring it down and back up, and the Wait overloads
 * spin until the shared volatile state matches; for Stoped the process must also have exited.
 * Requests arrive through StartProcess or StartProcessByCache, each running on a pool task that
 * calls the assigned MapProcessor and then routes the result to OnResponse or OnException for
 * timing, callbacks, tracing and logging. The counters and the busy and free stopwatches feed the
 * Diag snapshot, and Start clears Processor and ProcessID so they must be set again afterwards.
 */
namespace City.Server
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Text;
  using System.Threading;
  using System.Threading.Tasks;
  using CityGSR.Properties;

  /// <summary>
  /// 地图 Session
  /// </summary>
  public class MapSession : MarshalByRefObject, IMapSession
  {
    internal int _id;
    internal MapServerHost _serverHost;
    internal MapProcessor _processor;
    internal SessionTracer _tracer;

    internal int _processId;
    internal Process _winProcess;
    internal MapSessionType _type;
    internal int _groupId;
    /// <summary>
    /// Volatile because Wait polls it in a loop while Start, Stop, Kill, TestAlive and the State
    /// setter write it.
    /// </summary>
    internal volatile MapSessionState _state;
    internal volatile bool _isBusy = false;
    internal volatile bool _continueRunning = false;
    /// <summary>
    /// Counts cache requests in flight. It is changed only under the _freeWatch lock, and a nonzero
    /// value makes a cache session report busy.
    /// </summary>
    internal volatile int _cacheRefCount = 0;

    /// <summary>
    /// _freeWatch measures idle time and _busyWatch measures busy time. Both objects also serve as
    /// locks in Diag and StartProcessByCache.
    /// </summary>
    internal Stopwatch _freeWatch = new Stopwatch();
    internal Stopwatch _busyWatch = new Stopwatch();
    internal int _totalRequestTimes;
    internal int _totalExceptionTimes;
    /// <summary>
    /// Consecutive failures: each exception adds one and each successful processing resets it, so
    /// three failures and then a success give 3 and then 0.
    /// </summary>
    internal int _unceasingExceptionCount;

    internal string _status;

    internal void IncrementRequestTimes()
    {
      // Interlocked, so parallel request tasks cannot lose increments.
      Interlocked.Increment(ref _totalRequestTimes);
    }

    internal void IncrementExceptionTimes()
    {
      Interlocked.Increment(ref _totalExceptionTimes);
      Interlocked.Increment(ref _unceasingExceptionCount);
    }

    internal void ResetUnceasingExceptionCount()
    {
      Interlocked.Exchange(ref _unceasingExceptionCount, 0);
    }

    /// <summary>
    /// Stops the processing timer, times the response callback, then judges the bytes with
    /// MapDispatcher.CheckResponse; a failed check is only traced as a warning. Any exception in
    /// here is caught and traced, so it never reaches the caller's catch and leaves the exception
    /// counters unchanged.
    /// </summary>
    internal void OnResponse(MapRequestState requestState)
    {
      try
      {
        requestState.ProcessWatch.Stop();
        requestState.ResponseWatch.Start();
        if (requestState.CallbackResponse != null)
        {
          requestState.CallbackResponse(requestState);
        }

        requestState.ResponseWatch.Stop();
        requestState.TotalWatch.Stop();

        // Succeed reflects the content of the response bytes, not whether the processor threw.
        requestState.Succeed = MapDispatcher.CheckResponse(requestState.ResponseBytes, out requestState.ErrorMessage);
        if (!requestState.Succeed)
        {
          MapServerHost.Tracer.Warn(string.Format("{0:D4}> {1}", requestState.Id, requestState.ErrorMessage));
        }

        MapServerHost.Tracer.Debug(string.Format("{0:D4}> Rec {1} bytes: {2} ms, Resp {3} bytes: {4} ms, Proc {5} ms, Total {6} ms",
                    requestState.Id,
                    requestState.RequestText.Length,
                    requestState.RecieveWatch.Elapsed.TotalMilliseconds,
                    requestState.ResponseBytes.Length,
                    requestState.ResponseWatch.Elapsed.TotalMilliseconds,
                    requestState.ProcessWatch.Elapsed.TotalMilliseconds,
                    requestState.TotalWatch.Elapsed.TotalMilliseconds));

        LogManager.Append(requestState);
      }
      catch (Exception ex)
      {
        MapServerHost.Tracer.Warn(string.Format("{0:D4}> {1}", requestState.Id, ex.Message));
        MapServerHost.Tracer.Debug(string.Format("{0:D4}> {1}", requestState.Id, ex.StackTrace));
      }
    }

    /// <summary>
    /// Marks the request failed and replaces its response with an error text built from the
    /// ErrorResponseFormat resource, the code ErrException and the exception message. It then runs
    /// the exception callback with the same timer order as OnResponse, before tracing and logging.
    /// </summary>
    internal static void OnException(MapRequestState requestState, Exception ex)
    {
      requestState.HasException = true;
      requestState.ExceptionMessage = ex.Message;
      requestState.ExceptionStackTrace = ex.StackTrace;
      requestState.ResponseBytes = Encoding.Default.GetBytes(string.Format(Resources.ErrorResponseFormat, "ErrException", requestState.ExceptionMessage));

      requestState.ProcessWatch.Stop();
      requestState.ResponseWatch.Start();
      if (requestState.CallbackException != null)
      {
        requestState.CallbackException(requestState);
      }

      requestState.ResponseWatch.Stop();
      requestState.TotalWatch.Stop();

      MapServerHost.Tracer.Warn(string.Format("{0:D4}> {1}", requestState.Id, requestState.ExceptionMessage));
      MapServerHost.Tracer.Debug(string.Format("{0:D4}> {1}", requestState.Id, requestState.ExceptionStackTrace));

      LogManager.Append(requestState);
    }

    /// <summary>
    /// 地图服务器主机
    /// </summary>
    public IMapServerHost ServerHost
    {
      get { return _serverHost; }
    }

    /// <summary>
    /// 会话标识
    /// </summary>
    public int ID
    {
      get { return _id; }
    }

    /// <summary>
    /// 地图算法服务组
    /// </summary>
    public IMapSessionGroup Group
    {
      // Looked up by the stored group id on every read rather than cached.
      get { return MapSessionManager.GetMapGroup(_groupId); }
    }

    #region 接口实现

    public int ProcessID
    {
      set { _processId = value; }
    }

    public MapProcessor Processor
    {
      set { _processor = value; }
    }

    public ISessionTracer Tracer
    {
      get
      {
        // Created lazily on first use. An id below 1 throws InvalidOperationException, so the id
        // must be assigned before the tracer is first read.
        if (_tracer == null)
        {
          if (_id < 1)
          {
            throw new InvalidOperationException();
          }

          _tracer = new SessionTracer(_id);
        }

        return _tracer;
      }
    }

    public MapSessionState State
    {
      get
      {
        return _state;
      }
      set
      {
        _state = value;
      }
    }

    public MapSessionType Type
    {
      get { return _type; }
    }

    /// <summary>
    /// 是否忙碌中
    /// </summary>
    public bool IsBusy
    {
      get { return _isBusy; }
    }

    public MapSessionDiag Diag
    {
      get
      {
        // Builds a fresh snapshot on each read. Process figures stay zero when there is no process
        // or it has exited.
        MapSessionDiag diag = new MapSessionDiag
        {
          ID = _id,
          Type = _type,
          State = _state,
          IsBusy = _isBusy,
          RequestTimes = _totalRequestTimes,
          ExceptionTimes = _totalExceptionTimes,
          BusyTime = TimeSpan.Zero,
          FreeTime = TimeSpan.Zero,
          CpuTime = TimeSpan.Zero,
          Workingset = 0,
        };

        // For cache sessions, busy means at least one cache request in flight, not the _isBusy
        // flag.
        if (_type == MapSessionType.Cache)
        {
          diag.IsBusy = _cacheRefCount > 0;
        }

        // A running, non-busy session gets the idle text; any other case shows the last _status.
        if (diag.State == MapSessionState.Running && !diag.IsBusy)
        {
          diag.Description = "空闲";
        }
        else
        {
          diag.Description = _status;
        }

        lock (_busyWatch)
        {
          diag.BusyTime = _busyWatch.Elapsed;
        }

        lock (_freeWatch)
        {
          diag.FreeTime = _freeWatch.Elapsed;
        }

        if (_winProcess != null)
        {
          lock (_winProcess)
          {
            if (!_winProcess.HasExited)
            {
              // Refresh is required because Process caches its figures after the first read.
              _winProcess.Refresh();
              diag.Workingset = _winProcess.WorkingSet64;
              diag.PID = _winProcess.Id;
              diag.CpuTime = _winProcess.TotalProcessorTime;
            }
          }
        }

        return diag;
      }
    }
    public string Status
    {
      get { return _status; }
      set { _status = value; }
    }
    public bool ContinueRunning
    {
      get
      {
        return _continueRunning;
      }
    }
    #endregion

    #region Session 宿主
    public void Start()
    {
      // Resets the session for a new process. It disposes the old handle, clears the processor and
      // process id, keeps the free watch running and zeroes the exception counts, while the
      // request total is kept.
      _isBusy = false;
      if (_winProcess != null)
      {
        _winProcess.Dispose();
      }
      _winProcess = null;
      _processId = 0;
      _processor = null;

      if (!_freeWatch.IsRunning)
      {
        _freeWatch.Start();
      }

      if (_busyWatch.IsRunning)
      {
        _busyWatch.Stop();
      }

      _totalExceptionTimes = 0;
      _unceasingExceptionCount = 0;

      // The state is set to Starting before the launch. This class never sets Running itself;
      // Wait(Running) succeeds only after Running is assigned through the State setter.
      _state = MapSessionState.Starting;
      _continueRunning = true;

      string programFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "citygsp.exe");
      ProcessStartInfo info = new ProcessStartInfo(programFile);
      info.WorkingDirectory = Path.GetDirectoryName(programFile);
      // The child gets its session id as its single argument, e.g. sessionId:3.
      info.Arguments = "sessionId:" + _id;
      info.UseShellExecute = false;
      _winProcess = Process.Start(info);
      _processId = _winProcess.Id;
    }

    public void Stop()
    {
      // Only Starting and Running are handled; in any other state only the flag is cleared.
      _continueRunning = false;
      switch (_state)
      {
        // A process that is still starting is killed outright.
        case MapSessionState.Starting:
          Kill();
          break;
        // A live running process is asked to go idle through KickIdle and its state is left
        // unchanged; a missing or exited process is marked stopped at once.
        case MapSessionState.Running:
          if (_winProcess != null && !_winProcess.HasExited)
          {
            try
            {
              if (_processor != null)
              {
                _processor.KickIdle();
              }
            }
            catch
            {
              // nothing...
            }
          }
          else
          {
            _state = MapSessionState.Stoped;
          }

          _status = "准备关闭...";
          _busyWatch.Reset();
          _freeWatch.Reset();
          break;
      }
    }

    public void Kill()
    {
      // Terminates a live process, then forces every flag to the stopped, idle state and clears
      // the status and both watches.
      if (_winProcess != null && !_winProcess.HasExited)
      {
        _winProcess.Kill();
      }

      _continueRunning = false;
      _state = MapSessionState.Stoped;
      _isBusy = false;
      _status = "";
      _freeWatch.Reset();
      _busyWatch.Reset();
    }

    /// <summary>
    /// 等待执行完成
    /// </summary>
    /// <param name="newState"></param>
    /// <param name="millisecondsTimeout"></param>
    public bool Wait(MapSessionState newState, int millisecondsTimeout)
    {
      // Polls with SpinWait until the state equals newState. A negative timeout waits forever;
      // with 500 it returns false at the first check after more than 500 ms.
      Stopwatch watch = Stopwatch.StartNew();
      SpinWait spin = new SpinWait();
      while (true)
      {
        if (newState == _state)
        {
          // Reaching Stoped alone is not enough when a process handle exists: the process must
          // also have exited.
          if (newState == MapSessionState.Stoped)
          {
            if (_winProcess != null)
            {
              if (_winProcess.HasExited)
                return true;
            }
            else
              return true;
          }
          else
            return true;
        }

        if (millisecondsTimeout >= 0 && watch.ElapsedMilliseconds > millisecondsTimeout)
        {
          return false;
        }

        spin.SpinOnce();
      }
    }

    /// <summary>
    /// 等待多个地图算法服务会话执行完成
    /// </summary>
    /// <param name="sessions"></param>
    /// <param name="newState"></param>
    /// <param name="millisecondsTimeout"></param>
    public static bool Wait(MapSession[] sessions, MapSessionState newState, int millisecondsTimeout)
    {
      // Returns true only when every session matches newState and, for Stoped, has no live
      // process. An empty array returns true at once, and the timeout rules match the
      // single-session Wait.
      Stopwatch watch = Stopwatch.StartNew();
      SpinWait spin = new SpinWait();
      while (true)
      {
        bool goNextStep = true;
        foreach (var session in sessions)
        {
          if (newState != session._state)
          {
            goNextStep = false;
            break;
          }
          else if (newState == MapSessionState.Stoped && session._winProcess != null && !session._winProcess.HasExited)
          {
            goNextStep = false;
            break;
          }
        }

        if (goNextStep)
        {
          break;
        }
        else
        {
          if (millisecondsTimeout >= 0 && watch.ElapsedMilliseconds > millisecondsTimeout)
          {
            return false;
          }
        }

        spin.SpinOnce();
      }

      return true;
    }

    public bool Restart(int millisecondsWaitForExit, int millisecondsWaitForStart, int millisecondsDelay)
    {
      // Escalates to Kill when the graceful stop does not reach Stoped in time. It then optionally
      // sleeps, starts again and reports whether Running was reached within
      // millisecondsWaitForStart.
      Stop();
      if (!Wait(MapSessionState.Stoped, millisecondsWaitForExit))
      {
        Kill();
      }

      if (millisecondsDelay > 0)
      {
        Thread.Sleep(millisecondsDelay);
      }

      Start();
      return Wait(MapSessionState.Running, millisecondsWaitForStart);
    }

    public static void Restart(MapSession[] sessions, int millisecondsWaitForExit, int millisecondsWaitForStart)
    {
      // Restarts sessions one after another with no delay. Each result is discarded, so a session
      // that misses Running is not reported.
      foreach (var session in sessions)
      {
        session.Restart(millisecondsWaitForExit, millisecondsWaitForStart, 0);
      }
    }

    /// <summary>
    /// 维持原始算法服务已启动的状态
    /// </summary>
    public void KeepAlive()
    {
    }

    public void TestAlive()
    {
      // Any failure in the processor's probe marks the session stopped and not running, then
      // rethrows; with no processor it does nothing.
      try
      {
        if (_processor != null)
        {
          _processor.TestAlive();
        }
      }
      catch (Exception ex)
      {
        _continueRunning = false;
        _state = MapSessionState.Stoped;
        throw ex;
      }
    }
    #endregion

    #region 映射服务处理程序
    public void StartProcess(MapRequestState requestState)
    {
      // Returns immediately, because the work runs on a pool task.
      Task.Factory.StartNew(() =>
      {
        IncrementRequestTimes();
        requestState.WaitWatch.Stop();
        requestState.ProcessWatch.Start();
        _status = string.Format("[{0}] {1}", requestState.MapName, requestState.RequestCode);

        try
        {
          requestState.ResponseBytes = _processor.ProcessRequest(requestState.MapName, requestState.RequestCode, requestState.RequestText);
          // Success clears the consecutive-failure count; a processor exception adds to both
          // counters and goes to OnException.
          ResetUnceasingExceptionCount();
          OnResponse(requestState);
        }
        catch (Exception ex)
        {
          IncrementExceptionTimes();
          OnException(requestState, ex);
        }
        finally
        {
          // Hands the session back to the manager whether processing succeeded or failed.
          MapSessionManager.Free(this);
        }

      }, TaskCreationOptions.PreferFairness);
    }
    #endregion

    #region 映射缓存处理程序
    public void StartProcessByCache(MapRequestState requestState)
    {
      // Lets requests overlap on one session, tracked by _cacheRefCount instead of being released
      // to the manager. For example, two overlapping requests move the count 0→1 (free watch
      // stops, busy watch restarts), 1→2, then 2→1 and 1→0 (busy watch stops, free watch restarts
      // from zero).
      Task.Factory.StartNew(() =>
      {
        IncrementRequestTimes();
        requestState.WaitWatch.Stop();
        requestState.ProcessWatch.Start();

        lock (_freeWatch)
        {
          if (_cacheRefCount == 0)
          {
            _freeWatch.Stop();
            _busyWatch.Reset();
            _busyWatch.Start();
          }

          ++_cacheRefCount;
          _status = string.Format("[{0}] {1}", requestState.MapName, requestState.RequestCode);
        }

        try
        {
          requestState.ResponseBytes = _processor.ProcessRequestByCache(requestState.MapName, requestState.RequestCode, requestState.RequestText);
          ResetUnceasingExceptionCount();
          OnResponse(requestState);
        }
        catch (Exception ex)
        {
          IncrementExceptionTimes();
          OnException(requestState, ex);
        }
        finally
        {
          lock (_freeWatch)
          {
            // Decremented in finally, so the count returns to zero even when processing throws.
            --_cacheRefCount;
            if (_cacheRefCount == 0)
            {
              _busyWatch.Stop();
              _freeWatch.Reset();
              _freeWatch.Start();
            }
          }
        }

      }, TaskCreationOptions.PreferFairness);
    }
    #endregion

    #region MarshalByRefObject
    public override object InitializeLifetimeService()
    {
      // Returning null gives this remoting object an unlimited lease, so references held by remote
      // callers do not expire.
      return null;
    }
    #endregion
  }
}
