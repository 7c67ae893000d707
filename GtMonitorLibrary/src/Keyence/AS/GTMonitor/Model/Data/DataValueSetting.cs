using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Keyence.AS.GTMonitor.Common.Helper;

namespace Keyence.AS.GTMonitor.Model.Data
{
    /// <summary>
    /// One setting definition per data number, read from the bundled per-model XML.
    /// </summary>
    [DataContract(Namespace = "")]
    public class DataValueSetting
    {
        [DataMember]
        public int DataNo { get; set; }

        [DataMember]
        public DataValueType DataValueType { get; set; }

        [DataMember]
        public bool IsReadonly { get; set; }

        [DataMember]
        public bool NotCopy { get; set; }

        [DataMember]
        public bool NotInitialize { get; set; }

        [DataMember]
        public bool IsSensorSupport { get; set; }

        #region 明細

        /// <summary>
        /// 項目名称
        /// </summary>
        [DataMember]
        public string Text { get; set; }

        /// <summary>
        /// データ種別
        /// </summary>
        /// <remarks>
        /// DataValueType では、スケールとオフセット、ランクなどを区別できない。
        /// その補完的に利用する値です。
        /// </remarks>
        [DataMember]
        public DataType DataType { get; set; }

        /// <summary>
        /// 操作制限指定による依存先データ番号
        /// </summary>
        [DataMember]
        public int DependencyDataNo { get; set; }

        /// <summary>
        /// 操作制限指定の値条件に使用する値
        /// </summary>
        [DataMember]
        public string Condition { get; set; }

        /// <summary>
        /// 操作制限指定の値条件の種別
        /// </summary>
        [DataMember]
        public DependencyConditionType ConditionType { get; set; }

        /// <summary>
        /// 初期値
        /// </summary>
        [DataMember]
        public string DefaultValue { get; set; }

        /// <summary>
        /// 範囲
        /// </summary>
        [DataMember]
        public DataValueRange Range { get; set; }

        /// <summary>
        /// 候補値と意味の対応表
        /// </summary>
        /// <remarks>
        /// KeyはValueTypeがDefinedの時の実際の値。
        /// ValueはValueTypeがDefinedの時の実際の値の意味。
        /// </remarks>
        [DataMember]
        public CandidateValueCorrection CandidateValues { get; set; }

        #endregion

        [DataMember]
        public int Length { get; set; }

        /// <summary>
        /// CandidateValues and DefaultValue start non-null so lookups work even when the XML omits
        /// them. The serializer skips the constructor, so OnDeserializing does the same.
        /// </summary>
        public DataValueSetting()
        {
            CandidateValues = new CandidateValueCorrection();
            DefaultValue = string.Empty;
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            CandidateValues = new CandidateValueCorrection();
            DefaultValue = string.Empty;
        }

        /// <summary>
        /// Returns the readable name of a candidate value; non-Defined types and unknown keys give
        /// fixed English messages instead of throwing.
        /// </summary>
        public string GetDefinedDisplayString(string value)
        {
            if (DataValueType != DataValueType.Defined)
            {
                return "Is  not Defined values.";
            }

            // The lookup is by the exact string, so "1" and "01" are different keys.
            if (!CandidateValues.ContainsKey(value))
            {
                return "Undefined value.";
            }

            return CandidateValues[value];
        }
    }

    /// <summary>
    /// コレクションデータとのやりとりに使用する専用クラス
    /// </summary>
    /// <remarks>
    /// シリアライズ時の要素名に難があったので、作成。
    /// </remarks>
    [CollectionDataContract(Name = "DataValueSettings", ItemName = "Entry", KeyName = "DataNo", ValueName = "Setting", Namespace = "")]
    public class DataValueSettingStore : SortedDictionary<int, DataValueSetting>
    {
        /// <summary>
        /// Sorted by data number, so enumeration is always in ascending DataNo order.
        /// </summary>
        public DataValueSettingStore()
        {

        }
    }
}
