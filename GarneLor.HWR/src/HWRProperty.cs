namespace GarneLor.HWR
{
    /// <summary>
    /// 手写识别选项。
    /// </summary>
    public class HWRProperty
    {
        /// <summary>
        /// 精度
        /// </summary>
        public int Digits { get; set; } = 3;

        /// <summary>
        /// 入舍规则，表示保留小数后几位时，如何取舍。分为0或1，0表示四舍五入(Half Away From Zero)，1表示四舍六入五成双(Half To Even)
        /// </summary>
        public int RoundingMode { get; set; } = 0;

        /// <summary>
        /// 角度制或弧度制
        /// </summary>
        public string RadianOrDegree { get; set; } = "optraddeg=degree";

        /// <summary>
        /// 分数或小数
        /// </summary>
        public FractionType FractionType { get; set; } = FractionType.Decimals;

        /// <summary>
        /// 防止重触
        /// </summary>
        public bool PreventContact { get; set; } = true;

        /// <summary>
        /// 识别范围
        /// </summary>
        public RecognitionScope RecognitionScope { get; set; } = RecognitionScope.All;
    }
}
