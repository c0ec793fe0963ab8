/*
 * Runs one simulation call through a 300-slot input array and a 300-slot output array, which
 * callers fill and read through the one-based Input and Output indexers, then check ReturnCode and
 * ReturnMessage after Run. Run either writes the inputs to a file and launches a caller
 * executable, or calls the native library in this process. An in-process call runs directly, or on
 * a reusable worker thread that two manual reset events hand off to and that a timeout bounds.
 * ExecuteSpyro may first run a Powell search, which calls ExecuteSpyroRun repeatedly through
 * WideBoilingToFullConversion to match the original PINA values of a wide-boiling feed. Zero means
 * success, positive codes are warnings and negative codes are errors.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Common.Properties;
using BelneLia.ProcessTools.Maths;

namespace BelneLia.Ethylene.SpyroLink
{
  public class Spyro : IDisposable
  {
    /// <summary>
    /// Each instance has its own pair of handshake signals with its worker thread, so two
    /// instances running timed in-process calls do not signal each other.
    /// </summary>
    internal System.Threading.ManualResetEvent _readyToRun = new System.Threading.ManualResetEvent(false);
    /// <summary>
    /// The worker sets this after each ExecuteSpyro. Run resets it before signalling ready, then
    /// waits on it with the timeout.
    /// </summary>
    internal System.Threading.ManualResetEvent _runFinished = new System.Threading.ManualResetEvent(false);

    /// <summary>
    /// During a timed in-process run this is swapped for a collector, so messages logged on the
    /// worker thread are buffered and replayed to the original log afterwards.
    /// </summary>
    private IMessage _log;
    private bool _disposed;
    private Thread _spyroWorkThread;
    /// <summary>
    /// Zero is success, positive a warning and negative an error. Codes -10000 to -10004, 200 and
    /// -200 are set in this class rather than by the native library.
    /// </summary>
    private int _returnCode;
    private SpyroInput _spyroInput;
    private SpyroOutput _spyroOutput;
    /// <summary>
    /// Zero means wait without limit. Any other value bounds both the out-of-process wait (plus two
    /// seconds) and the in-process worker wait.
    /// </summary>
    private TimeSpan _timeout = TimeSpan.Zero;
    /// <summary>
    /// Both arrays are passed whole to the native call; the one-based indexers subtract one to
    /// reach a slot.
    /// </summary>
    private double[] _input = new double[300];
    private double[] _output = new double[300];
    /// <summary>
    /// Chooses which native binding is called, and is passed to the out-of-process caller as
    /// "double" or "single".
    /// </summary>
    private bool _isDouble;
    private string _dllName = "SPYSCH.DLL";
    private string _entryName = "SPYSCH";
    /// <summary>
    /// When this is null or empty, the native call gets a 20-character null buffer instead of a
    /// 128-character copy of the name.
    /// </summary>
    private string _filename = string.Empty;
    /// <summary>
    /// Collects the child process's standard output lines; Run recreates it at the start of every
    /// call.
    /// </summary>
    private StringBuilder _consolMessages;
    /// <summary>
    /// Loaded at the start of each ExecuteSpyro and kept in a field, because
    /// WideBoilingToFullConversion, called back by the solver, looks up indices such as NPAR in the
    /// same list.
    /// </summary>
    private ICollection<SpyroIOParam> _inputList;
    /// <summary>
    /// Receives the output fractions of each search trial; its ComponentGroups totals are compared
    /// against _originalPina.
    /// </summary>
    private FullCharacterisation _wideBoilingFeed;
    /// <summary>
    /// Paraffin, isoparaffin and naphthene values as supplied, kept because the search overwrites
    /// those input slots; the aromatic target is 100 minus their sum.
    /// </summary>
    private double[] _originalPina;

    /// <summary>
    /// Clear zeroes both arrays before the indexer wrappers are built; each wrapper holds this
    /// instance and reads its arrays directly.
    /// </summary>
    public Spyro(IMessage log)
    {
      _log = log;
      Clear();
      _spyroInput = new SpyroInput(this);
      _spyroOutput = new SpyroOutput(this);
    }
    /// <summary>
    /// Only marks the instance disposed; Reset, which aborts the worker, runs only from an explicit
    /// Dispose.
    /// </summary>
    ~Spyro()
    {
      Dispose(false);
    }

    #region IDisposable Members
    public void Dispose()
    {
      Dispose (true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Repeated calls do nothing once _disposed is set, and the worker thread is aborted only when
    /// disposing is true.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if(!_disposed)
      {
        if(disposing)
        {
          Reset();
        }
        _disposed = true;
      }
    }
    #endregion

    public bool IsDouble
    {
      set { _isDouble = value; }
      get { return _isDouble; }
    }

    public string DllName {
      get { return _dllName; }
      set { _dllName = value; }
    }

    public string EntryName {
      get { return _entryName; }
      set { _entryName = value; }
    }

    public string GeometryFilename {
      get { return _filename; }
      set { _filename = value; }
    }

    /// <summary>
    /// Aborts the in-process worker, if any, and drops it so the next timed Run starts a new
    /// thread. Run calls this on timeout and Dispose calls it too.
    /// </summary>
    public void Reset()
    {
      if(_spyroWorkThread != null)
      {
        _spyroWorkThread.Abort();
        _spyroWorkThread = null;
      }
    }

    /// <summary>
    /// Zeroes all 300 input and output slots; the return code is left as it was.
    /// </summary>
    public void Clear()
    {
      for(int i=0; i<300; ++i)
      {
        _input[i] = 0;
        _output[i] = 0;
      }
    }

    public SpyroInput Input
    {
      get { return _spyroInput; }
    }

    public TimeSpan Timeout
    {
      set { _timeout = value; }
      get { return _timeout; }
    }

    public SpyroOutput Output
    {
      get { return _spyroOutput; }
    }

    /// <summary>
    /// Returns the live array rather than a copy, so writes through it change what the next Run
    /// sends.
    /// </summary>
    public double[] InputArray
    {
      get { return _input; }
    }

    public double[] OutputArray
    {
      get { return _output; }
    }

    public int ReturnCode
    {
      get { return _returnCode; }
    }

    /// <summary>
    /// Use this the oeprtaor to access the index ( from 1 to 300 )
    /// </summary>
    // indexes are usually greater than one therefore reduce them by one to position them within the arrary
    // 51 means item in position 50, the differentail is a single .
    public class SpyroInput
    {
      private Spyro _spyro;
      internal SpyroInput(Spyro spyro)
      {
        _spyro = spyro;
      }
      /// <summary>
      /// Index 1 maps to slot 0 and 300 to slot 299; index 0 or 301 throws
      /// IndexOutOfRangeException.
      /// </summary>
      public double this[int index]
      {
        set { _spyro._input[index - 1] = value; }
        get { return _spyro._input[index - 1]; }
      }
    }
    public class SpyroOutput
    {
      private Spyro _spyro;
      internal SpyroOutput(Spyro spyro)
      {
        _spyro = spyro;
      }
      /// <summary>
      /// Read-only view with the same one-based mapping; _output changes only through Clear, the
      /// native call or the output file parse.
      /// </summary>
      public double this[int index]
      {
        get { return _spyro._output[index - 1]; }
      }
    }

    //Invokes Spyro and passes the input and returns the output.
    //Returns RetVal to indicate success or otherwise.
    public int Run(bool useOutOfProcExe)
    {
      // A fresh buffer for each run, so output captured from an earlier child process is not
      // logged again.
      _consolMessages = new StringBuilder();

      // If we are running as a 64 bit process force spyro executable to be called.
      if (!useOutOfProcExe && IntPtr.Size != 4)
      {
        _log.Log(MessageType.Debug, "Not running in a 32 bit process - forcing out of process call to Spyro.");
        useOutOfProcExe = true;
      }

      if (useOutOfProcExe)
      {
        // The data files are resolved against the working folder. That folder becomes the
        // process-wide current directory and stays so after Run returns.
        Environment.CurrentDirectory = SRSpyroWrapper.SpyroWorkingFolder;
        string inputFilePath  = Path.Combine(Environment.CurrentDirectory, "SpyroInputs.Data");
        string outputFilePath = Path.Combine(Environment.CurrentDirectory, "SpyroOutputs.Data");
        try
        {
          // Input file layout is the timeout in seconds on the first line, then the 300 input
          // values one per line, all formatted with the current culture.
          using (StreamWriter writer = new StreamWriter(inputFilePath))
          {
            writer.WriteLine(_timeout.TotalSeconds);
            for (int i = 0; i < 300; i++)
            {
              writer.WriteLine(_input[i]);
            }
          }

          // remove output file, if any exists.
          File.Delete("SpyroOutputs.Data");

          // Zeroed so the finally block reads the output file only when neither a timeout nor an
          // abnormal exit set a code. The stale file was deleted above, so any file found must
          // come from this run.
          _returnCode = 0;
          string dllPrecision        = IsDouble ? "double" : "single";
          // Arguments are input path, output path, entry name, precision word, library name and
          // geometry filename. All are quoted except the entry name.
          var spyroProcessStartInfo  = new System.Diagnostics.ProcessStartInfo(
              Path.Combine(SRSpyroWrapper.SpyroWorkingFolder, "LanmeTiaSpyroCaller.exe"),
              "\"" + inputFilePath + "\" \"" + outputFilePath + "\" " + _entryName + " \"" + dllPrecision + "\" \"" + _dllName + "\" \"" + _filename + "\"");
          spyroProcessStartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden; 
          spyroProcessStartInfo.UseShellExecute = false;
          // Redirected output with UseShellExecute false is what lets the child's lines reach
          // spyroProcess_OutputDataReceived.
          spyroProcessStartInfo.RedirectStandardOutput =true;

          spyroProcessStartInfo.CreateNoWindow=true;

          using (var proc = new System.Diagnostics.Process())
          {
            proc.StartInfo  = spyroProcessStartInfo;
            proc.OutputDataReceived  += new System.Diagnostics.DataReceivedEventHandler(spyroProcess_OutputDataReceived);

            proc.Start();
            // Starts asynchronous line reading after Start; each line then arrives through the
            // OutputDataReceived handler.
            proc.BeginOutputReadLine();

            // The cast truncates before the multiply. A Timeout of 30.7 s gives (int)32.7 = 32, so
            // the wait is 32000 ms.
            if (Timeout != TimeSpan.Zero)
            {
              // Give it an extra two seconds over the allowable run time to ensure it has timed out by itself
              if (!proc.WaitForExit((int)(Timeout.TotalSeconds + 2) * 1000))
              {
                // -10001 marks the child timeout, so the finally block skips reading the output
                // file.
                _returnCode = -10001;
                _log.Log(MessageType.Warn, Resources.Timeout);

                proc.Kill();
              }
              // Waiting again without a limit, after a Kill too, makes sure the process has ended
              // and its redirected output has been read before the buffer is logged.
              proc.WaitForExit();
            }
            else
            {
              proc.WaitForExit();
            }

            //direct child process's std output into the log
            if (_consolMessages.Length > 0)
            {
              string[] lines = _consolMessages.ToString().Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
              foreach (string line in lines)
              {
                _log.Log(MessageType.Debug, line);
              }
            }

            // A nonzero exit code counts only when no timeout was recorded; -10003 also stops the
            // output file from being read.
            if (_returnCode == 0 && proc.ExitCode != 0)
            {
              _returnCode = -10003;
              _log.Log(MessageType.Warn, 
                     string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                   Resources.UnexpectedSpyroExit, proc.ExitCode));
            }
          }
        }
        finally
        {
          // This also runs when writing the input or starting the process throws. If that happens
          // after _returnCode was zeroed, the file check still runs before the exception
          // propagates.
          if (_returnCode == 0)
          {
            if (File.Exists(outputFilePath))
            {
              using (StreamReader reader = new StreamReader(outputFilePath))
              {
                // Output file layout is the return code on the first line, then one skipped line,
                // then 300 values, all parsed with the invariant culture.
                _returnCode = int.Parse(reader.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                reader.ReadLine();
                for (int i = 0; i < 300; i++)
                {
                  _output[i] = double.Parse(reader.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                }
              }
            }
            else
            {
              _returnCode = -10002;
              _log.Log(MessageType.Warn, Resources.SpryoOutputGone);
            }
          }
        }
      }
      else // in process
      {
        // A zero timeout runs the native code on the caller's thread with no limit.
        if (_timeout == TimeSpan.Zero)
        {
          ExecuteSpyro();
        }
        else
        {
          // The worker logs through _log, so for the timed run _log is swapped for a collector
          // that keeps every level. The finally block replays the collected lines to the original
          // log as Debug messages.
          IMessage oldLog = _log;
          MessageLogCollector collector = new MessageLogCollector(null, true);

          try
          {
            _log = collector;

            // The worker persists across timed runs and is created only when none exists,
            // including after Reset aborted the previous one.
            if (_spyroWorkThread == null)
            {
              _spyroWorkThread = new Thread(ExecuteThreadedSpyro);
              _spyroWorkThread.Name = Resources.ThreadName;
              _spyroWorkThread.IsBackground = true;
              // Cleared before Start so the new thread blocks until the ready signal below.
              _readyToRun.Reset();
              _spyroWorkThread.Start();
            }

            // _runFinished is cleared before _readyToRun is set, so only the finish signal of this
            // run can satisfy the wait.
            _runFinished.Reset();
            _readyToRun.Set();
            // On timeout the worker is aborted through Reset and -10000 is recorded. The warning
            // goes to the saved log because _log still points at the collector.
            if (!_runFinished.WaitOne(_timeout, false))
            {
              Reset();
              _returnCode = -10000;
              oldLog.Log(MessageType.Warn, Resources.Timeout2);
            }
            // Leaves the ready signal cleared whether or not the worker consumed it.
            _readyToRun.Reset();
          }
          finally
          {
            _log = oldLog;
            if (collector.Messages.Count > 0)
            {
              foreach (string line in collector.Messages)
              {
                _log.Log(MessageType.Debug, line);
              }
            }
          }
        }
      }
      return ReturnCode;
    }

    /// <summary>
    /// Appends each child output line; at end of stream Data is null and AppendLine adds just a
    /// line break.
    /// </summary>
    private void spyroProcess_OutputDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
    {
      if (_consolMessages != null)
        _consolMessages.AppendLine(e.Data);
    }

    /// <summary>
    /// Endless loop: each ready signal runs one simulation and signals finished; it ends when
    /// aborted, or with the process, as a background thread.
    /// </summary>
    private void ExecuteThreadedSpyro()
    {
      while (true)
      {
        // WaitOne followed by Reset consumes the signal, so the loop runs once per Set from Run.
        _readyToRun.WaitOne();
        _readyToRun.Reset();

        ExecuteSpyro();

        // Wakes Run's timed wait; it is reached only when ExecuteSpyro returns normally.
        _runFinished.Set();
      }
    }

    /// <summary>
    ///    Executes Spyro using provided input arrays and returns results in
    ///    output arrays after making the necessary adjustments to take care of potential failure conditions.
    /// </summary>   
    private void ExecuteSpyro()
    {
      // Loaded here on each call, and used by the CalcMode, IBP and FBP lookups below as well as
      // by the search callback.
      _inputList = ECSupport.SpyroInputs;

      // CalcMode = -1 requests autodetection of whether the boiling points are "wide"
      if (Input[ECSupport.GetIOValueByKey(_inputList, "CalcMode")] == -1)
      {
        // Next, place the input boiling points into temporary variables
        double feedIBP = Input[ECSupport.GetIOValueByKey(_inputList, "IBP")] ;
        double feedFBP = Input[ECSupport.GetIOValueByKey(_inputList, "FBP")] ;

        // The feed is treated as having a wide boiling range if (IBP < 130) and (FBP > 180)
        if (feedIBP < 130 && feedFBP > 180)
        {
          // Wide boiling feed

          _wideBoilingFeed = new FullCharacterisation();

          // IBP 35 with FBP 200 takes this branch, while IBP 35 with FBP 170, or IBP 140, takes a
          // single run instead. A fresh characterisation object receives each trial's outputs.
          double pina1 = Input[ECSupport.GetIOValueByKey(_inputList, "NPAR")] ;  //naphtha paraffin
          double pina2 = Input[ECSupport.GetIOValueByKey(_inputList, "IPAR")] ;  //naphtha isoparaffin
          double pina3 = Input[ECSupport.GetIOValueByKey(_inputList, "NAFT")] ;  //naphtha naphthene

          // Target values for the residual, copied before the search starts writing trial values
          // into the same input slots.
          _originalPina = new double[] { pina1, pina2, pina3 };

          // Powell varies the three fractions and calls WideBoilingToFullConversion for each
          // trial, which runs the native code. The value Powell returns is treated as the final
          // residual, and the input and output slots hold whatever the last evaluated trial wrote.
          double residual = new RootN
          {
            Tolerance = 1.0E-3,
            IterationLimit = 200
          }.Powell(WideBoilingToFullConversion, new double[] { pina1, pina2 , pina3 });

          // ReturnCode reflects the last native run; if that failed, the residual checks are
          // skipped and its code stays.
          if (ReturnCode == 0)
          {
            _log.Log(MessageType.Debug, string.Format(System.Globalization.CultureInfo.CurrentCulture, "Wide boiling point convergence completed ({0:N2})", residual));
            // A residual above 1 is a failure (-200) and above 0.1 a warning (200); 0.1 or less
            // keeps code 0. For example, 0.5 gives 200.
            if (residual > 1)
            {
              _returnCode = -200;
              _log.Log(MessageType.Error,
                    string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                  Resources.SpryoFailed, _returnCode, ReturnMessage));
            }
            else if (residual > 0.1)
            {
              _returnCode = 200;
              _log.Log(MessageType.Warn, string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                    Resources.SpryoWarning, _returnCode, ReturnMessage));
            }
          }
        }
        else
        {
          ExecuteSpyroRun();
        }
      }
      else
      {
        ExecuteSpyroRun();
      }
    }


    /// <summary>
    /// The objective for the Powell search. Out-of-range trials get a penalty without running the
    /// native code; otherwise it runs once and returns the root-mean-square difference between the
    /// four group totals and their targets.
    /// </summary>
    public double WideBoilingToFullConversion(double[] value)
    {
      double rv = 0;

      double otherParams = 0.0;
      for (int i = 0; i < 3; i++)
      {
        // Recognise negative inputs as out of bounds and steer the search back into the permissable region
        // by returning a penalty that grows with the distance from the lower boundary.
        if (value[i] < 0.0)
        {
          // The first negative component returns at once. A value of -0.5 returns -(-1.5)*1e6 =
          // 1.5e6, so the penalty is at least 1e6 and grows with the violation.
          return -(value[i] - 1) * 1.0E6; 
        }

        otherParams += value[i];
      
      }


      // Next, confirm specified compositions sum to no more than 100.0.
      if (100.0 - otherParams < 0) {
        // A sum of 102 gives -(100-102-1)*1e6 = 3e6.
        return -(100.0 - otherParams - 1) * 1.0E6;
      }

      // Reached only when all three values are nonnegative and sum to at most 100, so the aromatic
      // remainder is nonnegative.
      Input[ECSupport.GetIOValueByKey(_inputList, "NPAR")] = value[0];
      Input[ECSupport.GetIOValueByKey(_inputList, "IPAR")] = value[1];
      Input[ECSupport.GetIOValueByKey(_inputList, "NAFT")] = value[2];

      // AROM is the remainder
      Input[ECSupport.GetIOValueByKey(_inputList, "AROM")] = 100.0 - otherParams;
      // ExecuteSpyroRun sets _returnCode and logs an Error for any nonzero code, so each failing
      // trial is logged.
      ExecuteSpyroRun();

      if (ReturnCode == 0)
      {
        // Each output value is scaled by 100 into a component fraction, read through the one-based
        // Output indexer with the entry's CompositionIndex.
        foreach (ComponentEntry entry in _wideBoilingFeed.Composition)
        {
          entry.ComponentFraction = 100.0d * Output[entry.CompositionIndex];
        }

        // Compute the error against the original PINA values
        Dictionary<ComponentType, double> componentGroups = _wideBoilingFeed.ComponentGroups;
        // Take group totals 30, 20, 25 and 25 against targets 32, 20, 24 and 24 (aromatic target
        // 100-76). The squares are 4+0+1+1 = 6, and the residual is sqrt(6/4) ≈ 1.22.
        double residual = Math.Pow(componentGroups[ComponentType.Paraffin] - _originalPina[0], 2) +
                                        Math.Pow(componentGroups[ComponentType.Isoparaffin] - _originalPina[1], 2) +
                                        Math.Pow(componentGroups[ComponentType.Naphthenic] - _originalPina[2], 2) +
                                        Math.Pow(componentGroups[ComponentType.Aromatic] -
                                          (100.0 - (_originalPina[0] + _originalPina[1] + _originalPina[2])), 2);
        residual = Math.Sqrt(residual / 4.0);

        // NaN is replaced by 1e6 because NaN compares false against every value.
        if (double.IsNaN(residual))
        {
          rv = 1.0E6;
        }
        else
        {
          rv = residual;
        }
      }
      else
      {
        // A failed native run returns a fixed 10000 instead of a residual.
        rv = 10000;
      }
      return rv;
    }

    private void ExecuteSpyroRun()
    {
      // Empty for a bare name such as the default, in which case the current directory is not
      // changed.
      string dllFolder = Path.GetDirectoryName(_dllName);
      char[] filenameArray;
      if (string.IsNullOrEmpty(_filename))
      {
        // This will avoid the error condition in Spyro code that handles files names shorter than 20 chars
        filenameArray = new char[20];
        for (int i = 0; i < filenameArray.Length; ++i)
          filenameArray[i] = '\0';
      }
      else
      {
        // Non-empty names are copied into a 128-character buffer padded with nulls; characters
        // beyond 128 are dropped.
        filenameArray = new char[128];
        for (int i = 0; i < filenameArray.Length; ++i)
          filenameArray[i] = i < _filename.Length ? _filename[i] : '\0';
      }

      _log.Log(MessageType.Debug, string.Format(
                 System.Globalization.CultureInfo.CurrentCulture,
                 Resources.SpyroCalled, _entryName, _dllName));

      // Saved so the finally block can restore it; it is changed only when the library path
      // contains a folder.
      String savedWorkDir = Directory.GetCurrentDirectory();
      try
      {
        if (!string.IsNullOrEmpty(dllFolder))
        {
          Directory.SetCurrentDirectory(dllFolder);
        }

        // Used when ECSupport.SpyroLogFile has no file name part.
        const string defaultLogFileName = "fort.99";

        // create the Spyro log file in the working folder before calling Spyro
        try
        {
          // Creates the log file empty, or truncates an existing one, in the library folder, or in
          // the saved directory when there is no folder. A failure is logged and the run
          // continues.
          string logFileName = Path.GetFileName(ECSupport.SpyroLogFile);
          using (var tempFile = File.Create(Path.Combine(string.IsNullOrEmpty(dllFolder) ? savedWorkDir :
            dllFolder, string.IsNullOrEmpty(logFileName) ? defaultLogFileName : logFileName)))
          {
          }
        }
        catch
        {
          _log.Log(MessageType.Error, string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                    Resources.CantCreate, string.IsNullOrEmpty(dllFolder) ? savedWorkDir : dllFolder));
        }

        try
        {
          // Both branches pass zeroed derivative inputs and a 300 by 300 derivative output matrix
          // that is discarded after the call.
          if (_isDouble)
          {
            var _derivativeSpyInDouble = new double[_input.Length];
            var _derivativeSpyOutDouble = new double[_output.Length, _output.Length]; // double[,]

            for (int i = 0; i < _derivativeSpyInDouble.Length; ++i) _derivativeSpyInDouble[i] = 0.0;

            SafeNativeMethods.InvokeDllDouble(_entryName, _dllName, filenameArray, filenameArray.Length,
                                             _input, _derivativeSpyInDouble, _output, _derivativeSpyOutDouble, out _returnCode);
          }
          else
          {
            // Values are narrowed to float for the call and widened back afterwards, so input
            // slots also come back rounded; 0.1 returns as 0.100000001490116.
            float[] _singleInput = new float[_input.Length];
            float[] _singleOutput = new float[_output.Length];
            float[] _derivativeSpyInSingle = new float[_input.Length];
            float[,] _derivativeSpyOutSingle = new float[_input.Length, _input.Length];  // float[,]
            
            // Temporarily get the input data into 32 bit arrays
            for (int i = 0; i < _singleInput.Length; ++i)
            {
              _singleInput[i] = (float)_input[i];
              _derivativeSpyInSingle[i] = (float)0.0;
            }
            for (int i = 0; i < _singleOutput.Length; ++i) 
              _singleOutput[i] = (float)_output[i];


            // The function's own return value is ignored; the status is taken from the out
            // parameter.
            SafeNativeMethods.InvokeDllFloat(_entryName, _dllName, filenameArray, filenameArray.Length, 
                                             _singleInput, _derivativeSpyInSingle, _singleOutput, _derivativeSpyOutSingle, out _returnCode);

      
            // Copy any output data into the _output array.
            for (int i = 0; i < _singleInput.Length; ++i) _input[i] = _singleInput[i];
            for (int i = 0; i < _singleOutput.Length; ++i) _output[i] = _singleOutput[i];

          }
        }
        catch (Exception ex)
        {
          // Any managed exception from the call, such as a missing library or entry point, is
          // logged as message, source and stack trace and mapped to -10004.
          _log.Log(MessageType.Error, string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.ExceptionDetected, ex.Message));
          _log.Log(MessageType.Error, string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Source, ex.Source));
          _log.Log(MessageType.Error, string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Trace, ex.StackTrace));

          _returnCode = -10004;
        }
      }
      finally
      {
        // The directory is restored only if it was changed above.
        if (!string.IsNullOrEmpty(dllFolder))
        {
          Directory.SetCurrentDirectory(savedWorkDir);
        }
      }

      // Any nonzero code, warnings included, is logged at Error level with its ReturnMessage text.
      if (_returnCode == 0)
      {
        _log.Log(MessageType.Debug, Resources.SpyroOk);
      }
      else
      {
        _log.Log(MessageType.Error, string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                  Resources.SpryoFailed, _returnCode, ReturnMessage));
      }
    }

    /// <summary>
    /// Positive codes, such as 200 from a loosely converged wide-boiling search, count as warnings.
    /// </summary>
    public bool IsWarning
    {
      get { return _returnCode > 0; }
    }

    public bool IsError
    {
      get { return _returnCode < 0; }
    }

    public bool IsOk
    {
      get { return _returnCode == 0; }
    }

    /// <summary>
    /// Maps both native status codes and the codes set in this class to text. An unlisted code such
    /// as 999 yields "Unexpected return code [999]".
    /// </summary>
    public string ReturnMessage
    {
      get
      {
        switch (this._returnCode)
        {
          case 0: return "OK";
          case 101: return "Individual component less than 0";
          case 102: return "Coke thickness less than 0";
          case 103: return "Sum of feed composition not equal to 100.0";
          case 104: return "Component not valid for AGO version of Spyro";
          case 105: return "Component not valid for LPG version of Spyro";
          case 111: return "Hydrocarbon flowrate outside the normal range";
          case 112: return "Dilution steam ratio outside the normal range";
          case 113: return "Coil Inlet Pressure outside the normal range";
          case 114: return "Radiant Wall Temperature outside the normal range";
          case 115: return "Coil Inlet Temperature outside the normal range";

          case -101: return "Furnace id is not valid";
          case -102: return "Feed type is not valid";
          case -103: return "Feed characterization not available with LPG Spyro";
          case -104: return "Feed char: density of naphtha fraction > density of entire feed";
          case -105: return "Feed char: density of gasoil fraction < density of entire feed";
          case -106: return "Feed characterization did not converge";
          case -111: return "Hydrocarbon flowrate less than or equal to zero";
          case -112: return "Dilution steam ratio less than zero";
          case -113: return "Coil Inlet Pressure less than or equal to zero";
          case -114: return "Radiant Wall Temperature less than or equal to zero";
          case -115: return "Coil Inlet Temperature less than or equal to zero";
          case -117: return "Radiant Wall Temperature less than or equal to coil inlet temperature";
          case -118: return "Key component not in feed specification";
          case -119: return "A boiling curve is specified, but the detailed composition has non-zeros";
          case -120: return "IOB, log file number invalid (negative, or reserved number)";

          case 200: return "Poor convergence (> 0.1) of naphtha PINA values in Wide Boiling feedstock.";
          case -200: return "Failed to converge naphtha PINA values in Wide Boiling feedstock.";

          case -231: return "Hydrocarbon flowrate less than or equal to zero";
          case -232: return "Dilution steam ratio less than zero";
          case -233: return "Coil Inlet Pressure less than or equal to zero";
          case -234: return "Radiant Wall Temperature less than or equal to zero";
          case -235: return "Coil Inlet Temperature less than or equal to zero";

          case 315: return "Estimated linear velocity at outlet seems too low (< 50 m/s). The inlet flow (per SPYRO® coil) may be incorrect";
          case 316: return "Estimated linear velocity at outlet seems too high (> 350 m/s). The inlet flow (per SPYRO® coil) may be incorrect";

          case 1001: return "Singular Jacobian in Broyden routine";
          case 1002: return "\"R\" singular in Broyden routine";
          case 1003: return "Maximum iteration exceeded in Broyden routine";
          case 1004: return "Solution not reached in Broyden routine";
          case 1005: return "Inlet pressure not correctly specified";
          case 1006: return "Output pressure reached lower limit";
          case 1007: return "Set point outlet pressure too low";

          case -2001: return "CPU ID not valid (or incorrect security key)";
          case -2002: return "License expiration date exceeded";
          case -2003: return "File integrity error. The PRTC file is corrupted (or for another project)";
          case -2004: return "The password in the PRTPYR is not correct. The combination PRTC + PRTPYR may be wrong, or typo in the password";
          case -2006: return "Last used date and time incorrect";
          case -2008: return "Cannot open Pyrotec file (PRTC.DAT)";
          case -2009: return "User file (PRTPYR.DAT) not found";
          case -2012: return "Cannot locate a security key (either locally or on the network)";
          case -2013: return "Cannot locate a security key (on the network)";
          case -2014: return "Network settings file (PYROTEC.INI) not found";

          case -3004: return "The binary license file (PRTC.DAT) cannot be accessed";
          case -3005: return "The ASCII password file (PRTPYR.DAT) cannot be accessed";
          case -3006: return "The binary geometry file (*.KTI) cannot be found or accessed";

          case -4001: return "License server does not have license that matches requested feature";
          case -4002: return "License has expired";
          case -4003: return "No license server is running";
          case -4004: return "Communication with license server is timeout";
          case -4005: return "Server-locked feature cannot be issued";
          case -4006: return "More than one licence code found";
          case -4007: return "No PYROTEC.INI file found";
          case -4008: return "Can not open error log file";
          case -4009: return "Unsuccessful in setting contact server";
          case -4010: return "The licensing resources are not available at the time of the request";
          case -4011: return "The network is unavailable";
          case -4012: return "SentinelLM libraries initialization failure";
          case -4013: return "SPYSCH/CONFIG module not activated";

          case -4100: return "Unknown error message";

          case -10000: return "Timeout on executing thread";
          case -10001: return "Timeout on LanmeTiaSpyroCaller.Exe execution";
          case -10002: return "Spyro output file not found";
          case -10003: return "SpyroCaller unexpectedly exited";
          case -10004: return "Error calling Spyro dll";

          default: return "Unexpected return code [" + _returnCode.ToString(System.Globalization.CultureInfo.CurrentUICulture) + "]";
        }
      }
    }

  };
  }
