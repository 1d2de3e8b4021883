namespace Common
{
    public static class CommonDistinctValues
    {
        /// <summary>
        /// Report ids from here up are custom reports (rows of the Reports table, whose ids start here); below, standard ReportTypes
        /// </summary>
        public const int CUSTOM_REPORT_NUMBER = 1000;
    }
}
