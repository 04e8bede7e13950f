/*
 * Stores text as a list of 32-bit units in which a base code point followed by a Unicode variation
 * selector is folded into one value: the low 22 bits hold the base, bit 30 flags the fold, and
 * bits 22–29 hold a selector index. Text comes in through Set and Append, which decode UTF-16,
 * drop unpaired surrogates and optionally control characters, then fold base+selector pairs
 * through MekeCodeWithUvs. ToString reverses this through GetCodeWithUVS and ConvertFromUtf32.
 * Length, indexing, Substring and IndexOf count folded units, while Trim and TrimEnd round-trip
 * through a .NET string and reparse. Each instance carries its allowSystemCode flag, which clones,
 * substrings, trims and concatenations keep from the left operand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace JalvoRia.PDF.Font
{
    /// <summary>
    /// UVSに対応した文字列を扱うクラスです。
    /// </summary>
    public class UVSString : IEnumerable<UInt32>
    {
        /// <summary>
        /// 指定したUVS付きのコードポイントが、UVS付きかを取得します。
        /// </summary>
        public static bool IsCodeWithUVS(UInt32 ch)
        {
            // Bit 30 marks a folded value; plain code points never reach it, since Unicode ends at
            // 0x10FFFF.
            return (ch & 0x40000000) != 0;
        }

        /// <summary>
        /// 指定したUVS付きのコードポイントを、UVS無しのコードポイントと
        /// Variation Selector のコードポイントに分解して返します。
        /// </summary>
        public static UInt32[] GetCodeWithUVS(UInt32 ch)
        {
            if (IsCodeWithUVS(ch))
            {
                // Bits 22–29 hold an 8-bit selector index: 0x00–0xEF for U+E0100–U+E01EF and
                // 0xF0–0xFF for U+FE00–U+FE0F, matching MekeCodeWithUvs.
                var valueVS = (ch & 0x3FC00000) >> 22;
                UInt32 vs = 0;
                // Example: index 0x05 gives 0xE0105; index 0xF3 takes the else branch, where &
                // binds before |, so the result is 0xFE00 | 0x03 = 0xFE03.
                if (valueVS >= 0 && valueVS <= 0xEF)
                    vs = 0xE0100 | valueVS;
                else
                    vs = 0xFE00 | valueVS & 0x0F;

                // Base first and selector second, the order they take in UTF-16 text.
                return new UInt32[] { GetBaseCodePoint(ch), vs };
            }
            else
                return new UInt32[] { ch };
        }

        /// <summary>
        /// 指定したUVS付きのコードポイントの、UVS無しのコードポイントを返します。
        /// </summary>
        public static UInt32 GetBaseCodePoint(UInt32 ch)
        {
            // Code points fit in 21 bits, so the 22-bit mask keeps the whole base while stripping
            // the flag and the selector index; an unfolded value comes back unchanged.
            return ch & 0x3FFFFF;
        }

        /// <summary>
        /// UTF-32のコードポイントから、UTF-16の文字列を生成します。
        /// UVSが有る場合は複数文字となる可能性があります。
        /// </summary>
        public static string ConvertFromUtf32(UInt32 ch)
        {
            var sb = new StringBuilder();
            // Each part goes through char.ConvertFromUtf32 separately, so a folded value becomes
            // the base's one or two chars followed by the selector's chars.
            foreach (var c in GetCodeWithUVS(ch))
                sb.Append(char.ConvertFromUtf32((int)c));
            return sb.ToString();
        }

        /// <summary>
        /// Codepointのリスト
        /// </summary>
        List<UInt32> internalCodepointList = new List<UInt32>();

        /// <summary>
        /// When false, Append drops code points below 0x20; clones, substrings and trims pass the
        /// flag on.
        /// </summary>
        bool allowSystemCode = true;

        /// <summary>
        /// 空文字列でUVSStringクラスのインスタンスを生成します。
        /// </summary>
        public UVSString()
        {
        }

        /// <summary>
        /// 指定文字列からUVSStringクラスのインスタンスを生成します。
        /// </summary>
        public UVSString(string value)
            : this(value, true)
        {
        }

        /// <summary>
        /// 指定文字列と制御コードを使うかどうかの値から、
        /// UVSStringクラスのインスタンスを生成します。
        /// </summary>
        public UVSString(string value, bool allowSystemCode)
        {
            // Must be set before Set, because Append reads the flag while filtering.
            this.allowSystemCode = allowSystemCode;
            this.Set(value);
        }

        /// <summary>
        /// Takes already-encoded units without parsing them, so folded values carry over unchanged.
        /// </summary>
        private UVSString(UInt32[] value, bool allowSystemCode)
        {
            this.allowSystemCode = allowSystemCode;
            // AddRange copies the values into this instance's own list, so it shares no storage
            // with the caller's array.
            this.internalCodepointList.AddRange(value);
        }

        /// <summary>
        /// 指定された位置のコードポイントを返します。
        /// </summary>
        public UInt32 this[int index]
        {
            get
            {
                // The index counts folded units, not UTF-16 chars.
                return internalCodepointList[index];
            }
        }

        /// <summary>
        /// この文字列の値を設定します。
        /// </summary>
        public string Value
        {
            set
            {
                // Replaces the whole content, parsed with this instance's allowSystemCode.
                Set(value);
            }
        }

        /// <summary>
        /// この文字列のコードポイントの数を取得します。
        /// </summary>
        public int Length
        {
            get
            {
                // A base and its selector count once, so "葛" followed by U+E0100 is 3 UTF-16 chars
                // but Length 1.
                return internalCodepointList.Count;
            }
        }

        /// <summary>
        /// このUVSStringと同じ値をもつ、文字列を返ます。
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            // Expands folded values back to base plus selector, so text from Append round-trips
            // except for characters it dropped.
            foreach (var ch in internalCodepointList)
                sb.Append(ConvertFromUtf32(ch));
            return sb.ToString();
        }

        /// <summary>
        /// この文字列と別のオブジェクトが、
        /// 等しいかを判定した値を返します。
        /// </summary>
        public override bool Equals(object obj)
        {
            // A non-UVSString becomes null through as, and the typed Equals treats null as
            // unequal.
            return Equals(obj as UVSString);
        }

        /// <summary>
        /// この文字列のハッシュ値を返します。
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            // Values are combined in order, so equal lists always hash alike, as Equals requires.
            foreach (var ch in internalCodepointList)
                hash = hash * 31 + (int)ch;
            return hash;
        }

        /// <summary>
        /// 2つの文字列を連結した文字列を返します。
        /// </summary>
        public static UVSString operator +(UVSString a, UVSString b)
        {
            var newString = a.Clone();
            // Raw units are joined, so no selector folds across the seam; the result keeps a's
            // flag.
            newString.internalCodepointList.AddRange(b.internalCodepointList.ToArray());
            return newString;

        }

        /// <summary>
        /// 2つの文字列を連結した文字列を返します。
        /// </summary>
        public static UVSString operator +(UVSString a, string b)
        {
            var newString = a.Clone();
            // b is parsed in its own buffer, so a selector at the start of b is dropped rather
            // than folded onto a's last unit.
            newString.Append(b);
            return newString;
        }

        /// <summary>
        /// 2つの文字列を連結した文字列を返します。
        /// </summary>
        public static UVSString operator +(UVSString a, int b)
        {
            var newString = a.Clone();
            // Added as-is, with no surrogate checks, control filtering or selector folding.
            newString.internalCodepointList.Add((uint)b);
            return newString;
        }

        /// <summary>
        /// 2つの文字列が等しいかどうかをしめす値を返します。
        /// </summary>
        public static bool operator ==(UVSString a, UVSString b)
        {
            // Two nulls are equal; a null right side alone is left to Equals, which returns false.
            if (((object)a) == null)
                return ((object)b) == null;
            return a.Equals(b);
        }

        /// <summary>
        /// 2つの文字列が等しくないかどうかをしめす値を返します。
        /// </summary>
        public static bool operator !=(UVSString a, UVSString b)
        {
            return !(a == b);
        }

        /// <summary>
        /// IEnumerableの実装です。
        /// </summary>
        public IEnumerator<UInt32> GetEnumerator()
        {
            // Yields from the live list, so changing this instance during enumeration makes List
            // throw.
            foreach (var ch in internalCodepointList)
                yield return ch;
        }

        /// <summary>
        /// IEnumerableの実装です。
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// UVS付きの文字列かどうかを判定する値を返します。
        /// </summary>
        public bool IsContainedUVS()
        {
            if (internalCodepointList == null)
                return false;
            // Scans for the bit-30 flag set by MekeCodeWithUvs.
            foreach (var ch in internalCodepointList)
                if (IsCodeWithUVS(ch))
                    return true;
            return false;
        }

        /// <summary>
        /// 自身の複製を返します。
        /// </summary>
        public UVSString Clone()
        {
            // The ToArray snapshot gives the clone its own list.
            return new UVSString(this.internalCodepointList.ToArray(), this.allowSystemCode);
        }

        /// <summary>
        /// この文字列と渡された文字列が等しいかを判定した値を返します。
        /// </summary>
        public bool Equals(UVSString obj)
        {
            if (((object)obj) == null)
                return false;
            // A folded value differs from its bare base, so "A" with a selector never equals "A".
            if (this.internalCodepointList.Count != obj.internalCodepointList.Count)
                return false;
            for (int i = 0; i < this.internalCodepointList.Count; i++)
            {
                if (this.internalCodepointList[i] != obj.internalCodepointList[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 指定位置以降の部分文字列を返します。
        /// </summary>
        public UVSString Substring(int start)
        {
            // Runs from start to the end; a start equal to Length gives an empty string.
            return Substring(start, internalCodepointList.Count - start);
        }

        /// <summary>
        /// 指定した位置から指定した長さの部分文字列を返します。
        /// </summary>
        public UVSString Substring(int start, int length)
        {
            UInt32[] buffer = new UInt32[length];
            // start and length are in folded units, so a folded pair is never split; a range past
            // the end makes CopyTo throw.
            internalCodepointList.CopyTo(start, buffer, 0, buffer.Length);
            return new UVSString(buffer, this.allowSystemCode);
        }
        /// <summary>
        /// Trimされた文字列を返します。
        /// </summary>
        public UVSString Trim()
        {
            // Trims whitespace on the UTF-16 form and reparses, which folds selectors again;
            // selectors are not whitespace, so a trailing pair stays whole.
            return new UVSString(this.ToString().Trim(), this.allowSystemCode);
        }
        /// <summary>
        /// Trimされた文字列を返します。
        /// </summary>
        public UVSString TrimEnd(char ch)
        {
            // Works on UTF-16 chars: passing a BMP selector such as U+FE00 strips it off a
            // trailing pair and leaves the bare base.
            return new UVSString(this.ToString().TrimEnd(ch), this.allowSystemCode);
        }

        /// <summary>
        /// 文字出現位置を検索し、開始位置を返します。
        /// </summary>
        public int IndexOf(char value)
        {
            return this.IndexOf(value.ToString());
        }

        /// <summary>
        /// 文字出現位置を検索し、開始位置を返します。
        /// </summary>
        public int IndexOf(string value)
        {
            // Ordinal search on the UTF-16 form gives a char offset, which the loop then turns
            // into a unit index.
            var index = this.ToString().IndexOf(value, StringComparison.Ordinal);
            if (index < 0)
                return -1;

            // Subtracts each unit's UTF-16 width until the offset hits zero. Example: units
            // [U+20BB7, 'a'] searched for "a" give offset 2; unit 0 is 2 chars wide, so the offset
            // becomes 0 and index 1 is returned.
            for (var i = 0; i < this.internalCodepointList.Count; i++)
            {
                if (index == 0)
                    return i;
                // The offset jumped past zero, so the match starts inside a unit, such as at the
                // selector of a folded pair, and has no unit index.
                if (index < 0)
                    return -1;
                index -= ConvertFromUtf32(this.internalCodepointList[i]).Length;
            }
            // Also reached for an empty list, so an empty search there gives -1.
            return -1;
        }
        private void Set(string value)
        {
            // Clearing first makes this a replace; Append alone adds on.
            this.internalCodepointList.Clear();
            this.Append(value);
        }

        private void Append(string value)
        {
            // Int64 lets -1 mark dropped characters, which the second pass skips.
            List<Int64> buffer = new List<Int64>();
            // Holds a pending high surrogate between iterations, otherwise -1.
            Int64 codepoint = -1;
            foreach (var c in value)
            {
                // Example: D842 then DFB7 give 0x42 × 0x400 + 0x3B7 + 0x10000 = 0x20BB7. A high
                // surrogate without a low one is discarded, and the current char is handled afresh
                // below.
                if (codepoint >= 0xD800 && codepoint <= 0xDBFF)
                    codepoint = c >= 0xDC00 && c <= 0xDFFF ? (uint)((codepoint - 0xD800) * 0x400 + (c - 0xDC00) + 0x10000) : -1;
                if (codepoint == -1)
                    codepoint = c;
                // A high surrogate waits for the next char; one at the very end is lost, because
                // nothing follows the loop.
                if (codepoint >= 0xD800 && codepoint <= 0xDBFF)
                    continue;
                if (codepoint >= 0xDC00 && codepoint <= 0xDFFF)
                    codepoint = -1;
                // This runs after surrogate decoding, so it only tests whole code points.
                if (codepoint < 0x20 && !allowSystemCode)
                    codepoint = -1;
                buffer.Add(codepoint);
                // The reset keeps the next char from being read as a pair partner.
                codepoint = -1;
            }

            // UVSかどうかをチェック
            for (int i = 0; i < buffer.Count; i++)
            {
                codepoint = buffer[i];
                // A selector reaching the checks below had no usable base, because folded
                // selectors are skipped through i++, so it is discarded.
                if (codepoint == -1)
                    continue;
                // 補助異体字セレクタなら書かずに次へ
                if (codepoint >= 0xE0100 && codepoint <= 0xE01EF)
                    continue;
                // 異体字セレクタも書かずに次へ
                if (codepoint >= 0xFE00 && codepoint <= 0xFE0F)
                    continue;

                // 次が異体字セレクタなら対象品コードをUVSに変換
                if (codepoint >= 0x20 && (i + 1) < buffer.Count)
                {
                    // Only bases of 0x20 or above take a selector, so a selector after a control
                    // character or after another selector is dropped.
                    var p = MekeCodeWithUvs(codepoint, buffer[i + 1]);
                    if (codepoint != p)
                    {
                        codepoint = p;
                        // Consumes the selector so the loop does not meet it next.
                        i++;
                    }
                }
                // The cast is lossless: a base of at most 0x10FFFF plus the flag bits fits in 31
                // bits.
                this.internalCodepointList.Add((UInt32)codepoint);
            }
        }

        /// <summary>
        /// 対象品コードから、必要に応じUVS付きのコードを作成する
        /// </summary>
        public static long MekeCodeWithUvs(long codepoint, long nextCodepoint)
        {
            if (nextCodepoint >= 0xE0100 && nextCodepoint <= 0xE01EF)
            {
                // The low byte is 0x00–0xEF, and OR 0x100 adds the bit that lands on bit 30 after
                // the shift; for example, U+E0101 gives 0x101 << 22 = 0x40400000.
                var vs = ((nextCodepoint & 0xFF) | 0x100) << 22;
                codepoint = codepoint | vs;
            }
            else if (nextCodepoint >= 0xFE00 && nextCodepoint <= 0xFE0F)
            {
                // BMP selectors map to indexes 0xF0–0xFF, above the supplementary range, so
                // GetCodeWithUVS can tell the two kinds apart; for example, U+FE0F gives 0x1FF <<
                // 22 = 0x7FC00000.
                var vs = ((nextCodepoint & 0xFF) | 0x1F0) << 22;
                codepoint = codepoint | vs;
            }
            // Any other next value leaves the input unchanged, and Append uses this to decide
            // whether to consume the next element.
            return codepoint;
        }
    }
}
