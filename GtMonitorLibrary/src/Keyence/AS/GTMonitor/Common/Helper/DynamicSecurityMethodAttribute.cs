using System;

namespace Keyence.AS.GTMonitor.Common.Helper
{
    /// <summary>
    /// 動的に読み込まれるアセンブリで利用されているメソッドにマーキングするための属性です。
    /// </summary>
    public class DynamicSecurityMethodAttribute : Attribute
    {
        /// <summary>
        /// DynamicSecurityMethodAttributeクラスのインスタンスを初期化します。
        /// </summary>
        public DynamicSecurityMethodAttribute() { }
    }
}
