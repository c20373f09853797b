/*
 * Wraps a handwriting-recognition SDK engine and editor for math input. The constructor creates
 * and verifies the engine, starts it, and then opens an editor set up for word recognition with a
 * set of calculation parameters. Callers send strokes through AddStroke, DeleteStroke and Clear,
 * and the editor reports recognized content to OnContentChanged, which filters LaTeX candidates
 * and raises RecognizeChanged. Calculate, ToMathML and ToOMML pass LaTeX to the same editor, so
 * they need InitEditor to have created _editor first. Release closes the editor and then stops the
 * engine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Sunia.HWREngine.SDK;
using Sunia.HWREngine.SDK.Accredit;
using Sunia.HWREngine.SDK.Editor;
using Sunia.HWREngine.SDK.Enums;
using Sunia.HWREngine.SDK.Interfaces;
using GarneLor.HWR.Properties;

namespace GarneLor.HWR
{
    public class HWREngine
    {
        private static readonly int ENGINE_LOG_LEVEL = 3;
        
        private static readonly string CONFIG_NAME = "math.conf";

        /// <summary>
        /// Static, so InitEngine calls are serialized across all instances, not only within one.
        /// </summary>
        private static readonly object _engineLock = new object();
        
        private Engine _engine;

        private Editor _editor;

        private IParams _engineParams;

        private ICalculateParams _calcParams;

        /// <summary>
        /// Receives true only when InitEditor returns true, and false on every caught failure in
        /// InitEngine.
        /// </summary>
        private Action<bool> _action;

        /// <summary>
        /// Selects which JSON field Calculate returns; it stays Decimals until
        /// UpdateCalculateParams sets another value.
        /// </summary>
        private FractionType _fractionType = FractionType.Decimals;

        public event EventHandler<RecognizeChangedEventArgs> RecognizeChanged;
        
        /// <summary>
        /// InitEngine runs synchronously here, so the callback fires before the constructor
        /// returns.
        /// </summary>
        public HWREngine(Action<bool> action = null)
        {
            _action = action;
            InitEngine();
        }

        /// <summary>
        /// Combines application settings with this machine's board model and UUID. Cert, first-use
        /// and offline-id files resolve under a temp directory, while CertPath resolves under the
        /// current directory. Returns null if any step throws, and InitEngine then passes that null
        /// to Engine.CreateInstance.
        /// </summary>
        private VerifyInfo CreateVerifyInfo()
        {
            try
            {
                // Both directories are created before any path inside them is handed to the SDK.
                var extTempDir = Path.Combine(Path.GetTempPath(), "Sunia\\Alrolio\\Verify");
                if (!Directory.Exists(extTempDir))
                {
                    Directory.CreateDirectory(extTempDir);
                }

                var extTemDir2 = Path.Combine(Path.GetTempPath(), "Sunia\\Alrolio\\Verify\\Logs");
                if (!Directory.Exists(extTemDir2))
                {
                    Directory.CreateDirectory(extTemDir2);
                }
                
                Logger.InfoFormatted("Verify dir:{0}", extTempDir);
                // Only Item2 of the board info is used, as the model.
                var boardInfo = Utilities.GetBoardInfo();
                var verifyInfo = new VerifyInfo
                {
                    AppID = Settings.Default.AppId,
                    PublicKey = Settings.Default.PublicKey,
                    BrandName = Settings.Default.BrandName,
                    OfflineCert = Settings.Default.OfflineCert,
                    Model = boardInfo.Item2,
                    Manufacturer = Settings.Default.Manufacturer,
                    DeviceId = Utilities.GetMachineUuid(),
                    UserId = Settings.Default.UserId,
                    AuthorizeLogEnabled = true,
                    AuthorizeLogPath = Path.Combine(extTemDir2, "authlog.txt"),
                    BaseUrl = Settings.Default.BaseUrl,
                    CertPwd = Settings.Default.CertPwd,
                    CertPath = Path.Combine(Environment.CurrentDirectory, Settings.Default.CertPath),
                    NetworkVer = Settings.Default.NetworkVer,
                    OnlineCertPath = Path.Combine(extTempDir, Settings.Default.OnlineCertPath),
                    RecFisrtUsePath = Path.Combine(extTempDir, Settings.Default.RecFisrtUsePath),
                    OfflineIdPath = Path.Combine(extTempDir, Settings.Default.OfflineIdPath)
                };
                Logger.InfoFormatted("GUID:{0}, Manufacturer:{1}, Model:{2}", verifyInfo.DeviceId, verifyInfo.Manufacturer, verifyInfo.Model);
                return verifyInfo;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            return null;
        }

        /// <summary>
        /// Creation failures and a null engine reach the outer handler, and failures from Start
        /// onward reach the inner one. Both handlers log the error and report false through the
        /// callback.
        /// </summary>
        public void InitEngine()
        {
            try
            {
                lock (_engineLock)
                {
                    var verifyInfo = CreateVerifyInfo();
                    _engine = Engine.CreateInstance(verifyInfo);
                    if (_engine == null)
                    {
                        throw new InvalidOperationException("Engine create failed");
                    }

                    _engine.SetOnVerifyCallback(OnEngineVerifyCallback);
                    
                    // The semaphore starts at count 0 with a maximum of 1, so WaitOne blocks until
                    // the Verify delegate calls Release. This turns verification into a blocking
                    // step that runs while _engineLock is held, so Start only runs after Verify
                    // completes.
                    var sema = new System.Threading.Semaphore(0, 1);
                    _engine.Verify(delegate
                    {
                        sema.Release();
                    });
                    sema.WaitOne();

                    try
                    {
                        _engine.Start();
                        var logDir = Path.Combine(Path.GetTempPath(), "Sunia\\Alrolio\\Logs");
                        if (!Directory.Exists(logDir))
                        {
                            Directory.CreateDirectory(logDir);
                        }

                        _engine.SetLogDir(logDir);
                        _engine.SetDebugLevel(ENGINE_LOG_LEVEL);
                        // The callback fires after Start and the log setup, and reports whether the
                        // editor opened. An exception anywhere in this block reports false instead.
                        _action?.Invoke(InitEditor());
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                        _action?.Invoke(false);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                _action?.Invoke(false);
            }
        }

        /// <summary>
        /// Returns true only if every step up to Open completes without throwing. Any exception,
        /// including the ArgumentNullException for missing assets, is logged and yields false.
        /// </summary>
        private bool InitEditor()
        {
            try
            {
                _engineParams = Engine.CreateEditorParams();
                _editor = _engine.CreateEditor(_engineParams);
                if (_editor == null)
                {
                    throw new InvalidOperationException("Editor create failed");
                }
                
                var dataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets\\math\\math\\");
                if (!Directory.Exists(dataDir))
                {
                    throw new ArgumentNullException("Assets is empty");
                }
                
                _engineParams.SetDataDir(dataDir);
                _engineParams.SetConfigName(CONFIG_NAME);
                _engineParams.SetResultPartitionCoordinate(false);
                _engineParams.SetResultCoordinate(false);
                _engineParams.SetWordSplitTimeLot(500);
                _engineParams.SetMode(RecognitionMode.RECOGNIZE_WORD);

                // From here on, _engineParams refers to the object returned by ObtainParams. The
                // calculate settings below are read from it, Open receives it, and
                // UpdateCalculateParams later passes it to UpdateParams.
                _engineParams = _editor.ObtainParams();
                _calcParams = _engineParams.GetCalculateParams();
                if (_calcParams == null)
                {
                    throw new InvalidOperationException("Get calculate params failed");
                }

                // Initial values: scale 3, rounding mode 0, degrees, and no result calculation.
                // UpdateCalculateParams overwrites these same four settings.
                _calcParams.SetMathResultScale(3);
                _calcParams.SetResultCalculate(false);
                _calcParams.SetMathResultRoundingMode(0);
                _calcParams.SetMathEngineRadianOrDegree("optraddeg=degree");
                
                // The handlers are registered before Open, so content callbacks raised by Open or
                // later are delivered to them.
                _editor.SetOnLoaded(OnLoaded);
                _editor.SetOnError(OnError);
                _editor.SetOnContentChanged(OnContentChanged);
                _editor.Open(_engineParams);
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            return false;
        }

        private void OnEngineVerifyCallback(int code, string msg, string info)
        {
            Logger.Info($"Verify code:{code}, msg:{msg}, info:{info}");
        }

        private void OnLoaded(Editor editor)
        {

        }

        private void OnError(Editor editor, int code, string msg)
        {
            Logger.Info($"Editor loaded error, message:{msg}");
        }

        /// <summary>
        /// The fraction type is stored even when _calcParams is null, so Calculate's choice of
        /// field still follows it. The SDK settings are only changed and pushed when _calcParams
        /// exists. A Compute scope turns result calculation on, and any other scope turns it off.
        /// </summary>
        public void UpdateCalculateParams(HWRProperty hwrProperty)
        {
            _fractionType = hwrProperty.FractionType;
            if (_calcParams != null)
            {
                _calcParams.SetMathResultScale(hwrProperty.Digits);
                _calcParams.SetMathResultRoundingMode(hwrProperty.RoundingMode);
                _calcParams.SetMathEngineRadianOrDegree(hwrProperty.RadianOrDegree);

                _calcParams.SetResultCalculate(hwrProperty.RecognitionScope == RecognitionScope.Compute);                
                _editor.UpdateParams(_engineParams);
            }
        }
        
        /// <summary>
        /// Parses the editor's JSON reply dynamically and picks one field by _fractionType:
        /// Decimals gives decimalResult, Fraction gives improperFractionResult, and any other value
        /// gives properFractionResult. If the call, the parsing or the field access throws, the
        /// error is logged and the empty string is returned.
        /// </summary>
        public string Calculate(string latex)
        {
            var answer = "";
            try
            {
                Logger.Info("Calculate latex " + latex);
                var result = JsonConvert.DeserializeObject<dynamic>(_editor.Calculate(latex));
                if (_fractionType == FractionType.Decimals)
                {
                    answer = result.decimalResult.ToString();
                }
                else if (_fractionType == FractionType.Fraction)
                {
                    answer = result.improperFractionResult.ToString();
                }
                else
                {
                    answer = result.properFractionResult.ToString();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            Logger.Info("After " + latex);
            return answer;
        }

        /// <summary>
        /// Both conversions run the input through LaTeXSymbol.PrepareLaTeX first, and neither
        /// catches exceptions.
        /// </summary>
        public string ToMathML(string latex)
        {
            latex = LaTeXSymbol.PrepareLaTeX(latex);
            return _editor.LatexToMathML(latex);
        }
        
        public string ToOMML(string latex)
        {
            latex = LaTeXSymbol.PrepareLaTeX(latex);
            return _editor.LatexToOfficeMathML(latex);
        }
        
        public int AddStroke(List<IRecognizePoint> recognizePoints)
        {
            return _editor.AddStrokePoints(recognizePoints);
        }

        public void DeleteStroke(int strokeId)
        {
            _editor.DeleteStrokePoints(strokeId);
        }
        
        public void Clear()
        {
            _editor.ClearContent();
        }
        
        /// <summary>
        /// The null-conditional calls let Release run after a failed or partial init. The editor is
        /// closed before the engine is stopped.
        /// </summary>
        public void Release()
        {
            _editor?.Close();
            _engine?.Stop();
        }

        /// <summary>
        /// Invoked by the editor with its content as JSON. Candidates are collected only when both
        /// type and groupcandidates are present. Each candidate is trimmed at the end, and blank or
        /// unsupported entries are dropped.
        /// </summary>
        private void OnContentChanged(Editor editor, string content)
        {
            try
            {
                var jsonResult = JsonConvert.DeserializeObject<dynamic>(content);
                var latexList = new List<String>();
                if (jsonResult.type != null)
                {
                    if (jsonResult.groupcandidates != null)
                    {
                        foreach (var candidate in jsonResult.groupcandidates)
                        {
                            string latex = candidate.ToString().TrimEnd();
                            if (!string.IsNullOrWhiteSpace(latex) && LaTeXSymbol.IsSupport(latex))
                            {
                                latexList.Add(latex);
                            }
                        }
                    }
                }

                // The event fires even with an empty list, for example for content without a type
                // field, so subscribers also learn when nothing is recognized. A parse failure is
                // logged and raises no event.
                RecognizeChanged?.Invoke(this, new RecognizeChangedEventArgs(latexList));
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
    }
}
