/*
 * Keeps one shared instance that records the culture chosen for the application, starting from the
 * culture of the thread that first uses the type. SetCulture replaces it and applies it as both
 * the formatting and the UI culture, but only to the calling thread.
 */
using System.Globalization;
using System.Threading;

namespace Keyence.AS.GTMonitor.Model.Common
{
    /// <summary>
    /// 文化情報管理クラス
    /// </summary>
    public class CultureManager
    {
        /// <summary>
        /// 静的インスタンスを有するジェネレータです。アクセスはこのプロパティを介して行います。
        /// </summary>
        public static CultureManager Instance
        {
            get { return INSTANCE; }
        }

        /// <summary>
        /// 初期化を行います。
        /// </summary>
        private CultureManager()
        {
            CurrentCulture = CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// 文化情報
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get;
            private set;
        }

        /// <summary>
        /// 文化情報を設定する
        /// </summary>
        /// <param name="cultureName">文化情報</param>
        public void SetCulture(string cultureName)
        {
            // A neutral name such as "en" yields a specific culture such as "en-US". An unknown
            // name throws before the stored culture or the thread is changed.
            CurrentCulture = CultureInfo.CreateSpecificCulture(cultureName);

            Thread.CurrentThread.CurrentCulture = CurrentCulture;
            Thread.CurrentThread.CurrentUICulture = CurrentCulture;
        }


        /// <summary>
        /// インスタンス
        /// </summary>
        private static readonly CultureManager INSTANCE = new CultureManager();
    }
}
