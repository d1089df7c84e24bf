/*
 * Source metadata attached to a request: data source, IP, device identifiers, geography text, and
 * production and collection timestamps.
 */
using System;

namespace TALNEVEX.Mobile.Core.Models
{
    public class QualityCheckModel
    {
        public string DataSource { get; set; }

        /// <summary>
        /// Ip地址
        /// </summary>
        public string SourceIp { get; set; }

        /// <summary>
        /// 移动数据标识
        /// </summary>
        public string SourceImei { get; set; }

        public string SourceImsi { set; get; }

        public string GeographyInfo { get; set; }

        public DateTime? ProductionDateTimestamp { get; set; }

        public DateTime CollectionDateTimestamp { get; set; }

        /// <summary>
        /// Only the production timestamp is set, to the current UTC time. The collection timestamp
        /// stays DateTime.MinValue and the strings stay null.
        /// </summary>
        public static QualityCheckModel BuildDefault()
        {
            return new QualityCheckModel()
            {
                ProductionDateTimestamp = DateTime.UtcNow,
            };
        }
    }
}
