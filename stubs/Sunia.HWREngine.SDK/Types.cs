// Stand-in for the recognition engine SDK's data types (Sunia.HWREngine.SDK): the licence data,
// the editor's parameters, and the points and paths of strokes.
using System.Collections.Generic;
using Sunia.HWREngine.SDK.Interfaces;

namespace Sunia.HWREngine.SDK.Accredit
{
    public class VerifyInfo
    {
        public string AppID { get; set; }
        public string PublicKey { get; set; }
        public string BrandName { get; set; }
        public string OfflineCert { get; set; }
        public string Model { get; set; }
        public string Manufacturer { get; set; }
        public string DeviceId { get; set; }
        public string UserId { get; set; }
        public bool AuthorizeLogEnabled { get; set; }
        public string AuthorizeLogPath { get; set; }
        public string BaseUrl { get; set; }
        public string CertPwd { get; set; }
        public string CertPath { get; set; }
        public string NetworkVer { get; set; }
        public string OnlineCertPath { get; set; }
        public string RecFisrtUsePath { get; set; }
        public string OfflineIdPath { get; set; }
    }
}

namespace Sunia.HWREngine.SDK.Enums
{
    public enum RecognitionMode
    {
        RECOGNIZE_WORD = 0
    }

    public enum ActionEvent
    {
        ACTION_DOWN = 0,
        ACTION_MOVE = 1,
        ACTION_UP = 2
    }
}

namespace Sunia.HWREngine.SDK.Interfaces
{
    public interface IParams
    {
        void SetDataDir(string dataDir);
        void SetConfigName(string configName);
        void SetResultPartitionCoordinate(bool enabled);
        void SetResultCoordinate(bool enabled);
        void SetWordSplitTimeLot(int milliseconds);
        void SetMode(Enums.RecognitionMode mode);
        ICalculateParams GetCalculateParams();
    }

    public interface ICalculateParams
    {
        void SetMathResultScale(int scale);
        void SetResultCalculate(bool calculate);
        void SetMathResultRoundingMode(int mode);
        void SetMathEngineRadianOrDegree(string radianOrDegree);
    }

    public interface IRecognizePoint
    {
        float X { get; set; }
        float Y { get; set; }
        long T { get; set; }
        int Action { get; set; }
    }
}

namespace Sunia.HWREngine.SDK
{
    public class RecognizePoint : IRecognizePoint
    {
        public RecognizePoint(float x, float y, long t, int action)
        {
            X = x;
            Y = y;
            T = t;
            Action = action;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public long T { get; set; }
        public int Action { get; set; }
    }

    public class RecognizePath
    {
        public int Id { get; set; }
        public int StrokeId { get; set; }
        public List<IRecognizePoint> RecognizePoints { get; set; }
    }
}
