/*
 * Finds double-quoted symbol names in calculator free-format expression text and renames them in
 * place. GenerateSymbolList and GenerateSymbolNameList pair each opening quote with the next
 * quote. GenerateSymbolList keeps only names listed as an OldId in the alteration data, together
 * with each name's start index. RefreshFreeFormat wraps those hits as ConflictResolutionSymbolData
 * carrying the old and new names. ReplaceConflictResolutionSymbol then rewrites them left to
 * right, shifting later indexes by each length change so they keep pointing at their names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Keyence.AS.GTMonitor.Model.Data
{
    [DataContract(Namespace = "")]
    public class CalculatorFreeFormatData
    {
        /// <summary>
        /// テキスト中のシンボル一覧を取得します。
        /// </summary>
        /// <param name="souceText"></param>
        /// <returns></returns>
        public static List<FreeFormatSymbolData> GenerateSymbolList(string souceText, List<SymbolAlterationData> symbolAlterationDataList)
        {
            var symbolList = new List<FreeFormatSymbolData>();
            // begin is -1 while no quote is open and otherwise holds the opening quote's index.
            // Quotes pair strictly in order, so a final unmatched quote is ignored. A null
            // souceText throws at Length.
            var begin = -1;
            for (var i = 0; i < souceText.Length; i++)
            {
                var letter = souceText[i];
                // センサ名定義箇所を抜き出す。
                if (letter == '"')
                {
                    if (begin == -1)
                    {
                        begin = i;
                    }
                    else
                    {
                        //
                        // 一つ発見。
                        // オブジェクトの中に記載する。
                        //
                        var length = i - begin;
                        // The substring runs from the opening quote up to the closing one, so it
                        // holds the leading quote, which Replace then strips. For "A"+"B" the
                        // first pair is at 0 and 2, giving a quote plus A, then A. Empty quotes
                        // give an empty name.
                        var symbolId = souceText.Substring(begin, length);
                        symbolId = symbolId.Replace("\"", string.Empty);
                        // Moves begin off the quote onto the name's first character, so the stored
                        // index is 1 for the "A" above, which is where
                        // ReplaceConflictResolutionSymbol expects the name to start.
                        begin++;

                        // Names with no matching OldId are dropped, so only symbols that will be
                        // renamed are returned. A name repeated in the text yields one entry per
                        // occurrence.
                        var replaceData = symbolAlterationDataList.FirstOrDefault(c => c.OldId == symbolId);
                        if (replaceData != null && replaceData.OldId != null)
                        {
                            var symbolData = new FreeFormatSymbolData(begin, replaceData.OldId);
                            symbolList.Add(symbolData);
                        }

                        // 初期化
                        begin = -1;

                    }
                }
            }

            return symbolList;
        }

        /// <summary>
        /// One occurrence of a symbol: Id is the name and InTextIndex is the index of its first
        /// character, just after the opening quote.
        /// </summary>
        public class FreeFormatSymbolData
        {
            public int InTextIndex { get; set; }

            public string Id { get; set; }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="inTextIndex">テキスト中の位置（文字インデックス）</param>
            /// <param name="id">ID</param>
            public FreeFormatSymbolData(int inTextIndex, string id)
            {
                InTextIndex = inTextIndex;
                Id = id;
            }
            public FreeFormatSymbolData(ConflictResolutionSymbolData data)
            {
                InTextIndex = data.InTextIndex;
                Id = data.Id;
            }
        }

        /// <summary>
        /// Describes a rename: OldId keeps the name as it was found in the text, while Id is
        /// overwritten with the new name.
        /// </summary>
        public class ConflictResolutionSymbolData : FreeFormatSymbolData
        {
            public string OldId { get; set; }

            public ConflictResolutionSymbolData(int inTextIndex, string id)
                : base(inTextIndex, id)
            {
                OldId = id;
            }

            public ConflictResolutionSymbolData(FreeFormatSymbolData symbolData)
                : base(symbolData.InTextIndex, symbolData.Id)
            {
                OldId = symbolData.Id;
            }
            /// <summary>
            /// Gives the signed length change of the rename. For example, OldId "AB" and Id "ABCD"
            /// give 2, and this amount shifts the positions of the symbols after it.
            /// </summary>
            public int GetIdLengthDifference()
            {
                return Id.Length - OldId.Length;
            }
        }

        /// <summary>
        /// テキスト中のシンボル一覧を取得します。
        /// </summary>
        /// <param name="souceText"></param>
        /// <returns></returns>
        public static List<string> GenerateSymbolNameList(string souceText)
        {
            // Uses the same quote-pair scan as GenerateSymbolList, but returns every quoted name
            // without filtering or positions, including duplicates and empty names.
            var symbolNameList = new List<string>();
            var begin = -1;
            for (var i = 0; i < souceText.Length; i++)
            {
                var letter = souceText[i];
                // センサ名定義箇所を抜き出す。
                if (letter == '"')
                {
                    if (begin == -1)
                    {
                        begin = i;
                    }
                    else
                    {
                        //
                        // 一つ発見。
                        // オブジェクトの中に記載する。
                        //
                        var length = i - begin;
                        var symbolName = souceText.Substring(begin, length);
                        symbolName = symbolName.Replace("\"", string.Empty);
                        symbolNameList.Add(symbolName);

                        // 初期化
                        begin = -1;
                    }
                }
            }

            return symbolNameList;

        }

        /// <summary>
        /// Returns the text with each quoted name listed in replaceDatas changed to its CurrentId.
        /// Null text gives an empty string, and unlisted names stay unchanged.
        /// </summary>
        public static string RefreshFreeFormat(string freeformatText, Dictionary<string, string> allSymbolDictionary, List<SymbolAlterationData> replaceDatas)
        {
            //
            // Do nothing if text is null
            //
            if (freeformatText == null)
            {
                return string.Empty;
            }

            var symbolList = GenerateSymbolList(freeformatText, replaceDatas);

            //
            // 必要な変換対象一覧
            //
            var newSymbolList = new List<ConflictResolutionSymbolData>();
            foreach (var symbol in symbolList)
            {
                var newSymbol = new ConflictResolutionSymbolData(symbol);
                // The first entry with this OldId supplies the new name; it is the same entry
                // GenerateSymbolList matched on.
                var replaceData = replaceDatas.FirstOrDefault(c => c.OldId == newSymbol.OldId);
                if (replaceData != null)
                {
                    newSymbol.Id = replaceData.CurrentId;
                }
                newSymbolList.Add(newSymbol);
            }

            return ReplaceConflictResolutionSymbol(freeformatText, newSymbolList);
        }

        /// <summary>
        /// The private constructor keeps callers from creating instances, so the class is used only
        /// through its static methods and nested types.
        /// </summary>
        private CalculatorFreeFormatData()
        {
        }

        private static string ReplaceConflictResolutionSymbol(string freeformatText, IEnumerable<ConflictResolutionSymbolData> newSymbolList)
        {
            if (newSymbolList == null)
            {
                throw new ArgumentNullException("newSymbolList");
            }

            //
            // テキスト中の文字インデックス順に並べる。
            //
            var orderdByIndex = newSymbolList.OrderBy(symbol => symbol.InTextIndex).ToList();

            var builder = new StringBuilder(freeformatText);

            // Each replacement shifts only the symbols to its right, so the list must be processed
            // in ascending position order for the shifts to land correctly.
            for (var i = 0; i < orderdByIndex.Count; i++)
            {
                var symbol = orderdByIndex[i];
                var length = symbol.OldId.Length;
                // The start and count limit the replacement to the OldId.Length characters at this
                // symbol's position, so the same name elsewhere in the text is handled by its own
                // entry.
                builder.Replace(symbol.OldId, symbol.Id, symbol.InTextIndex, length);

                //
                // 現在置換したシンボル文字に前シンボルによる位置ズレを加算します。
                //
                if (i + 1 < orderdByIndex.Count)
                {
                    for (var j = i + 1; j < orderdByIndex.Count; j++)
                    {
                        // For "A"+"B" with A→XYZ and B→Q, A at index 1 is replaced first; the
                        // difference of 2 moves B from 5 to 7, where it now sits. The passed-in
                        // objects are modified in place.
                        orderdByIndex[j].InTextIndex += symbol.GetIdLengthDifference();
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// シンボルの対応表
        /// </summary>
        /// <remarks>
        /// 対応させてることで、テキスト中に現れるシンボルを置換するようにしてます。
        /// つまり、対応表に載っていない場合は、システムに影響を与えない仕組みになっています。
        /// </remarks>
        public class SymbolAlterationData
        {
            public string OldId { get; set; }
            public string CurrentId { get; set; }

            public SymbolAlterationData(string oldId, string currentId)
            {
                OldId = oldId;
                CurrentId = currentId;
            }
        }
    }
}
