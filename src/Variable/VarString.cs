/*
 * Holds the application-wide settings that Startup binds from configuration and registers as a
 * singleton, so controllers and services can inject one shared instance. The string members take
 * configuration text directly. The numeric members are converted with Convert, so a missing key
 * leaves 0.
 */
namespace Point.MVC6.Variable
{
    public class VarString
    {
        public string GENC { get; set; }
        public string GPhone1 { get; set; }
        public string GPhone2 { get; set; }
        public string GPhone3 { get; set; }
        public string GPhone4 { get; set; }
        public string GPhone5 { get; set; }
        public string GPhone6 { get; set; }
        public string GPhone7 { get; set; }
        public string GPhone8 { get; set; }
        public string GPhone9 { get; set; }
        public string GPhone10 { get; set; }
        /// <summary>
        /// Filled from the GConr setting through Convert.ToInt32, so a missing key gives 0 and text
        /// that is not an integer throws when the options are first read.
        /// </summary>
        public int GConr { get; set; }
        public string GConrName { get; set; }
        public double GAmt { get; set; }
        public double GcAmt { get; set; }
        public double GPoint { get; set; }
        public double GcPoint { get; set; }
        public string Re_Phone { get; set; }
        public string User_Id { get; set; }
        public string User_Name { get; set; }
        public double User_Unit1 { get; set; }
        public double User_Unit2 { get; set; }
        public string GKakaoKey { get; set; }
        public string LocalKakaoKey { get; set; }
        public string AutoSend { get; set; }
        public string SendName { get; set; }
        public string GTemplate { get; set; }
        public string GKakaoPhone { get; set; }
        public string KakaoApi { get; set; }
    }
}
