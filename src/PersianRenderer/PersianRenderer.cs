/*
 * Converts a logical-order Persian/Arabic line into a visual-order string of presentation-form
 * characters, so a renderer that neither shapes nor reorders text can draw it left to right. The
 * static constructor fills three shared lookup tables, and every single-line renderer reads them
 * in two passes. The first pass walks the source from the start, picks each letter's contextual
 * form from its nearest non-mark neighbours, merges some letter sequences into ligatures, and
 * writes results from the end of a char array, so the line comes out reversed. The second pass
 * uses FormatingData to find stretches of left-to-right text (Latin, digits, spaces and brackets
 * around them) and reverses them back into reading order, after which the '\0' slots left by
 * ligatures are removed. The multi-line wrappers split at '\n', render each line alone and rejoin
 * the results, and an exception inside the two passes comes back as its message text instead of
 * rendered output.
 */
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Render persian\arabic character before using of Text property of Unity's UI\Text Component
/// </summary>
public static class PersianRenderer
{
    #region Declaration
    /// <summary>
    /// Selects how ASCII digits '0'..'9' (48..57) are written. English leaves them as they are,
    /// PersianMode1 adds 1584 (so '0' becomes 1632) and PersianMode2 adds 1728 (so '0' becomes
    /// 1776). Both shifted ranges, 1632..1641 and 1776..1785, lie in the gaps that IsRightToLeft
    /// leaves, so converted digits still count as left-to-right and keep their reading order after
    /// the reordering pass.
    /// </summary>
    public enum NumberMode
    {
        English  = 0,
        PersianMode1  = 1,
        PersianMode2  = 2
    }
    /// <summary>
    /// Maps a base letter code to its isolated presentation form. The shaping code adds +1 for the
    /// final form, +2 for initial and +3 for medial, so 1576 maps to 65167 and takes 65168, 65169
    /// or 65170 in the other positions. The field is public, static and mutable, and every render
    /// reads it. A letter with ShapeDic class 2 or 4 but no entry here makes the indexer throw
    /// during shaping, and the render method then returns that exception's message.
    /// </summary>
    public static Dictionary<int, int> CharDic       = new Dictionary<int, int>();
    /// <summary>
    /// Maps each bracket-like sign to its partner, filled in both directions so opening and closing
    /// signs are both found. IsPairedSign treats a stored value of 0 as absent, which works only
    /// because every partner code is nonzero.
    /// </summary>
    public static Dictionary<int, int> pairedSignDic = new Dictionary<int, int>();
    /// <summary>
    /// Joining class per letter code: 1 for marks that are skipped when a letter's neighbours are
    /// looked up, 2 for letters that take a joined form only from the letter before them, and 4 for
    /// letters that join on both sides. A code with no entry reads as 0 through TryGetValue and is
    /// copied through unshaped.
    /// </summary>
    public static Dictionary<int, byte> ShapeDic     = new Dictionary<int, byte>();
    /// <summary>
    /// Holds a code point together with its ShapeDic class. The render methods keep three of these
    /// (previous, current and next letter) and overwrite them on each step rather than recreating
    /// them.
    /// </summary>
    private struct CharProperties
    {
        public int Value;       // Int Value
        public byte Shape;      // (1)Shapeless, (2)Non-Joinable, (3)Right-Joinable, (4)Full-Joinable
        public CharProperties(int EntValue, byte EntShape)
        {
            Value = EntValue;
            Shape = EntShape;
        }
    }
    /// <summary>
    /// Analyses a single position of the reversed line for the reordering pass. Calculate fills the
    /// four fields for one index. IsSplitPairedSignEnd reads traceToSignTraceToSign from the most
    /// recent Calculate, so Calculate has to run on the same position before that call. Each render
    /// uses two instances: one describes where a run may start, and the other describes the
    /// positions scanned ahead of it.
    /// </summary>
    private class FormatingData
    {
        public bool isRightToLeft;
        public bool isPairedSign;
        /// <summary>
        /// Trace from the character after the analysed index up to the next paired sign. Calculate
        /// sets NextValue to -2 when no character follows the index.
        /// </summary>
        public TraceInfo traceToSign;
        /// <summary>
        /// Trace of the stretch that starts just past the sign that ended traceToSign. NextValue is
        /// -2 when Calculate could not start that trace inside the array.
        /// </summary>
        public TraceInfo traceToSignTraceToSign;
        /// <summary>
        /// this Method check that is pos pointer a splitPairedSignStart ?
        /// </summary>
        public bool IsSplitPairedSignStart(ref char[] str, int pos)
        {
            // Walks back over the characters before pos; the test in the loop passes for each of
            // them, since no paired sign is a space. The method returns true as soon as the
            // stretch from pos+1 to the next paired sign contains no right-to-left character.
            for (int i = pos - 1; i >= 0; i--)
                if (str[i] != ' ' || !IsPairedSign(str[i]))
                    if (TraceToPairedSign(ref str, pos + 1).ABSLeftToRight)
                        return true;
            // Reached when pos is 0, or when that stretch does contain right-to-left text. The
            // answer is then whether the stretch after pos holds any right-to-left character.
            if (TraceToPairedSign(ref str, pos + 1).RightToLeft)
                return true;
            else
                return false;
        }
        /// <summary>
        /// IsSplitPairedSignEnd
        /// </summary>
        public bool IsSplitPairedSignEnd(ref char[] str, int pos)
        {
            // First case: the text from pos+1 to the next sign is purely left-to-right, while the
            // text after that sign (from the last Calculate, which must have been on pos) contains
            // right-to-left characters. An example is a bracket enclosing Latin text that is
            // followed by Persian text.
            if (TraceToPairedSign(ref str, pos + 1).ABSLeftToRight && traceToSignTraceToSign.RightToLeft)
                return true;
            // Second case: right-to-left text lies on either side of pos, up to the nearest sign.
            // At pos 0 the backward trace starts at -1, throws inside, and reports RightToLeft
            // false.
            if (TraceToPairedSign(ref str, pos + 1).RightToLeft || TraceToPairedSignRev(ref str, pos - 1).RightToLeft)
                return true;
            return false;
        }
        /// <summary>
        /// IsJoinableStart
        /// </summary>
        public bool IsJoinableStart(ref char[] str, int pos)
        {
            // True for a bracket at pos when three things hold: the text after it is free of
            // right-to-left characters, a further paired sign closes that text before the last
            // index, and right-to-left text lies before pos. NextValue < Length-1 can hold only
            // when a sign was found, because an unfinished trace stops at Length-1. For pos 1 in
            // [R, '(', 'x', ')'], where R is a right-to-left letter, the forward trace stops at
            // ')' with NextValue 2 < 3 and the backward trace meets R, so the result is true.
            if (TraceToPairedSign(ref str, pos + 1).ABSLeftToRight && TraceToPairedSign(ref str, pos + 1).NextValue < str.Length - 1 && TraceToPairedSignRev(ref str, pos - 1).RightToLeft)
                return true;
            else
                return false;
        }
        /// <summary>
        /// IsJoinablePairedSign
        /// </summary>
        public bool IsJoinablePairedSign(ref char[] str, ref int firstPointer, ref int secondPointer)
        {
            // && binds tighter than ||, so the test reads: no right-to-left text between the sign
            // and the next sign, or (that trace ran to the end of the array and the text before
            // the sign back to the previous sign is left-to-right only). The sign's position is
            // firstPointer + secondPointer.
            if (!TraceToPairedSign(ref str, firstPointer + secondPointer + 1).RightToLeft || TraceToPairedSign(ref str, firstPointer + secondPointer + 1).NextValue == str.Length - 1 && TraceToPairedSignRev(ref str, firstPointer + secondPointer - 1).ABSLeftToRight)
            {
                // Searches forward from just past the sign for the first right-to-left character.
                // If there is none, the method returns false and leaves both pointers unchanged.
                int lastPos = firstPointer + secondPointer;
                for (int i = lastPos + 1; i < str.Length; i++)
                {
                    if (IsRightToLeft(str[i])) {
                        // Rewrites the caller's scan offset so that firstPointer + secondPointer
                        // lands one before that right-to-left character. The caller's loop then
                        // increments the offset, reaches the character and stops the run there.
                        // Example: with first 2, second 3 (sign at 5) and the next right-to-left
                        // character at 9, second = (9-6)+5-2 = 6 and the sum is 8.
                        secondPointer = (i - (lastPos + 1)) + lastPos - firstPointer;
                        return true;
                    }
                }
            };
            return false;
        }
        /// <summary>
        /// TraceToPairedSign Rev - (Integer) start => characterIndex and seek to paired sign
        /// </summary>
        public TraceInfo TraceToPairedSignRev(ref char[] str, int start)
        {
            // Walks from start toward index 0. RightToLeft is set and ABSLeftToRight is cleared
            // together, so the two are always opposites; ABSRightToLeft is cleared by any
            // character that is neither a space nor right-to-left. A start outside the array
            // throws at str[start], and the catch returns these initial values unchanged
            // (NextValue 0, RightToLeft false, both ABS flags true).
            var retTraceInfo = new TraceInfo { NextValue = 0, RightToLeft = false, ABSRightToLeft = true, ABSLeftToRight = true };
            try
            {
                while (true)
                {
                    // A paired sign stops the walk, including one at start itself. NextValue then
                    // becomes the index just after the sign.
                    if (IsPairedSign(str[start]))//PairedSign
                    {
                        start++;
                        retTraceInfo.NextValue = start;
                        break;
                    }
                    else if (IsRightToLeft(str[start]))
                    {
                        retTraceInfo.RightToLeft = true;
                        retTraceInfo.ABSLeftToRight = false;
                    }
                    else
                        if (str[start] != ' ')
                            retTraceInfo.ABSRightToLeft = false;

                    // Index 0 was reached without meeting a sign, so NextValue is 0.
                    if (start - 1 == -1)//end of string
                    {
                        retTraceInfo.NextValue = start;
                        break;
                    }
                    start--;
                }
            }
            catch
            { return retTraceInfo; };
            return retTraceInfo;
        }
        /// <summary>
        /// TraceToPairedSign - (Integer) start => characterIndex and seek to paired sign
        /// </summary>
        public TraceInfo TraceToPairedSign(ref char[] str, int start)
        {
            // Forward twin of the reverse trace. It stops on a paired sign with NextValue one
            // before the sign, or at the last index. Example: for ['a','b',' ','('] from 0, the
            // two letters clear ABSRightToLeft, the space is ignored, and '(' at 3 stops the walk,
            // giving NextValue 2, RightToLeft false, ABSRightToLeft false and ABSLeftToRight true.
            var retTraceInfo = new TraceInfo { NextValue = 0, RightToLeft = false, ABSRightToLeft = true, ABSLeftToRight = true };
            try
            {
                while (true)
                {
                    if (IsPairedSign(str[start]))//PairedSign
                    {
                        start--;
                        retTraceInfo.NextValue = start;
                        break;
                    }
                    else if (IsRightToLeft(str[start]))
                    {
                        retTraceInfo.RightToLeft = true;
                        retTraceInfo.ABSLeftToRight = false;
                    }
                    else
                        if (str[start] != ' ')
                            retTraceInfo.ABSRightToLeft = false;

                    // With no sign ahead, NextValue ends as Length-1. Callers compare against
                    // Length-1 to tell that no closing sign exists, while a sign found at index j
                    // gives j-1.
                    if (start + 1 == str.Length)//end of string
                    {
                        retTraceInfo.NextValue = start;
                        break;
                    }
                    start++;
                }
            }
            catch
            { return retTraceInfo; };
            return retTraceInfo;
        }
        /// <summary>
        /// IsPairedSign
        /// </summary>
        public bool IsPairedSign(int ent)
        {
            // TryGetValue leaves value at 0 on a miss, and every stored partner is nonzero, so a
            // nonzero value means the code is one of the registered signs, opening or closing.
            int value = 0;
             PersianRenderer.pairedSignDic.TryGetValue(ent, out value);
             return value != 0;
        }
        /// <summary>
        /// Is this entry a RightToLeft character
        /// </summary>
        public bool IsRightToLeft(int Ent)
        {
            // The bounds are exclusive, so the accepted ranges are 1434..1631, 1642..1775,
            // 1786..1791, 1866..1919, 64330..65021 and 65130..65279. All presentation forms
            // written by the shaping pass (CharDic values plus 0..3, the literal ligature and
            // special-case chars) fall in the last two ranges, so shaped letters count as
            // right-to-left. Spaces, Latin letters, '\0' and converted digits fall outside every
            // range.
            if ((Ent > 1433 && Ent < 1632) || (Ent > 1641 && Ent < 1776) || (Ent > 1785 && Ent < 1792) ||
                (Ent > 65129 && Ent < 65280) || (Ent > 64329 && Ent < 65022) || (Ent > 1865 && Ent < 1920))
                return true;
            else
                return false;
        }
        /// <summary>
        /// start => start to seek pairedSign until found!
        ///
        /// return - (Integer) : EndPointer [start+ret.value]
        /// </summary>
        public int TraceIsPairedSign(ref char[] str, int start)
        {
            // Counts consecutive paired signs beginning at start, without running past the end of
            // the array. It returns the index of the last sign in that run, or start itself when
            // str[start] is not a sign. Example: for "))a" from 0 the count is 2, it is reduced to
            // 1, and index 1 is returned.
            int ret = 0;
            while (true)
            { if (start + ret < str.Length && IsPairedSign(str[start + ret])) ret++; else break; };
            // The count includes start, so one is taken off to turn it into an offset to the last
            // sign.
            if (ret != 0)
                ret--;
            else
                return start;
            return start + ret;
        }
        /// <summary>
        /// start => start to seek pairedSign until found!
        ///
        /// return - (Integer) : EndPointer [start-ret.value]
        /// </summary>
        public int TraceIsPairedSignRev(ref char[] str, int start)
        {
            // Backward twin of TraceIsPairedSign: for "a((" from 2 it returns 1. The start-ret >
            // -1 check stops the walk at index 0.
            int ret = 0;
            while (true)
            { if (start - ret > -1 && IsPairedSign(str[start - ret])) ret++; else break; };
            if (ret != 0)
                ret--;
            else
                return start;
            return start - ret;
        }
        /// <summary>
        /// Check     this[start+1] is a space?
        ///           this[start+1] is Eq to : bool{RightToLeft} , int{NextValue}(next char position)
        /// </summary>
        public TraceInfo TraceIsSpace(ref char[] str, int start)
        {
            // Skips the spaces after start. NextValue is the first non-space index and RightToLeft
            // gives that character's direction; when only spaces remain, NextValue is Length and
            // RightToLeft is false, so trailing spaces count as followed by non-right-to-left
            // text. The ABS flags are left at their default false and carry no meaning here.
            TraceInfo ret = new TraceInfo();
            int i = start + 1;

            while (true)
            {
                if (i < str.Length)
                {
                    if (str[i] != ' ')
                    {
                        ret.RightToLeft = this.IsRightToLeft(str[i]); ret.NextValue = i; break;
                    };
                }
                else { ret.RightToLeft = false; ret.NextValue = i; break; }
                i++;
            };

            return ret;
        }
        /// <summary>
        /// Check     this[start+1] is a space?
        ///           this[start+1] is Eq to : bool{RightToLeft} , int{NextValue}(next char position)
        /// </summary>
        public TraceInfo TraceIsSpaceRev(ref char[] str, int start)
        {
            // Backward twin of TraceIsSpace: it stops at the first non-space before start, or
            // reports NextValue -1 and RightToLeft false when only spaces precede start.
            TraceInfo ret = new TraceInfo();
            int i = start - 1;

            while (true)
            {
                if (i > -1)
                {
                    if (str[i] != ' ')
                    {
                        ret.RightToLeft = this.IsRightToLeft(str[i]); ret.NextValue = i; break;
                    };
                }
                else { ret.RightToLeft = false; ret.NextValue = i; break; }
                i--;
            };
            return ret;
        }
        /// <summary>
        /// Calculate detail information about Index char
        /// 
        ///     isRightToLeft , isPairedSign
        ///     traceToSign {NextValue} , traceToSignTraceToSign {NextValue}
        /// </summary>
        public void Calculate(ref char[] str, int Index)
        {
            // Classifies the character at Index first. Both flags are read directly by the
            // run-start and run-stop tests in the render loops.
            this.isRightToLeft     = this.IsRightToLeft(str[Index]);
            this.isPairedSign      = this.IsPairedSign(str[Index]);
            // At the last index there is nothing to trace, so NextValue is set to -2. Only
            // NextValue is written in that case; the other fields of traceToSign keep what an
            // earlier Calculate stored.
            if (Index + 1 < str.Length)
                this.traceToSign       = this.TraceToPairedSign(ref str, Index + 1);
            else
                this.traceToSign.NextValue = -2;
            // The second trace starts two past the end of any run of signs at
            // traceToSign.NextValue, which normally means just past the sign that ended the first
            // trace. Example: for "x(y)z" at Index 0, the first trace from 1 stops on '(' with
            // NextValue 0; TraceIsPairedSign(0) returns 0; the second trace runs from 2 and stops
            // at ')' with NextValue 2.
            if (this.traceToSign.NextValue > -2 && this.traceToSign.NextValue + 2 < str.Length)
                this.traceToSignTraceToSign = this.TraceToPairedSign(ref str, this.TraceIsPairedSign(ref str, this.traceToSign.NextValue) + 2);
            else
                this.traceToSignTraceToSign.NextValue = -2;
        }
        /// <summary>
        /// -2 marks both traces as not yet computed, which is the same marker Calculate uses when a
        /// trace cannot be made.
        /// </summary>
        public FormatingData()
        {
            this.traceToSign.NextValue             = -2;
            this.traceToSignTraceToSign.NextValue  = -2;
            this.isRightToLeft                     = false;
            this.isPairedSign                      = false;
        }
    }
    /// <summary>
    /// Result of one trace. The meaning of NextValue depends on the producer: the index beside a
    /// sign, an array end, or the first non-space character. RightToLeft reports whether
    /// right-to-left text was met, ABSRightToLeft that nothing but right-to-left text and spaces
    /// was met, and ABSLeftToRight that no right-to-left text was met.
    /// </summary>
    private struct TraceInfo
    {
        public int NextValue; public bool RightToLeft , ABSRightToLeft , ABSLeftToRight;
    }
    #endregion
    #region Initial
    /// <summary>
    /// Runs once before the first use of the class. Every table is built with Dictionary.Add, which
    /// throws on a duplicate key, so a repeated code added while editing these tables makes the
    /// type initializer fail and every later use of the class throw TypeInitializationException.
    /// </summary>
    static PersianRenderer()
    {
        // character => isolated presentation form (initial = +2, medial = +3, final = +1)
        int[] charPairs =
        {
            1575, 65165,  1570, 65153,  1576, 65167,  1662, 64342,  1578, 65173,  1579, 65177,
            1580, 65181,  1670, 64378,  1581, 65185,  1582, 65189,  1583, 65193,  1584, 65195,
            1585, 65197,  1586, 65199,  1688, 64394,  1587, 65201,  1588, 65205,  1589, 65209,
            1590, 65213,  1591, 65217,  1592, 65221,  1593, 65225,  1594, 65229,  1601, 65233,
            1602, 65237,  1705, 64398,  1711, 64402,  1604, 65245,  1605, 65249,  1606, 65253,
            1608, 65261,  1607, 65257,  1740, 64508,  1610, 65265,  1574, 65161,  1572, 65157,
            1577, 65171,  1728, 64420,  1571, 65155,  1573, 65159,  1603, 65241,  1609, 65263,
            1657, 64358,  1658, 64350,  1659, 64338,  1663, 64354,  1664, 64346,  1667, 64374,
            1668, 64370,  1671, 64382,  1672, 64392,  1676, 64388,  1677, 64386,  1678, 64390,  1700, 64362,
            1702, 64366,  1709, 64467,  1713, 64410,  1715, 64406,  1722, 64414,  1723, 64416,
            1726, 64426,  1729, 64422,  1733, 64480,  1734, 64473,  1735, 64471,  1736, 64475,
            1737, 64482,  1739, 64478,  1744, 64484,  1746, 64430,  1747, 64432
        };
        // Reads the array two entries at a time: an even index holds a base code and the next
        // index holds its isolated form. The array length therefore has to stay even, or
        // charPairs[k + 1] runs past the end.
        for (int k = 0; k < charPairs.Length; k += 2)
            CharDic.Add(charPairs[k], charPairs[k + 1]);

        // (1) Shapeless
        for (int c = 1552; c <= 1562; c++)
            ShapeDic.Add(c, 1);
        // Class-1 codes are skipped when a letter's neighbours are looked up, so a letter followed
        // by marks still joins with the letter beyond them.
        for (int c = 1611; c <= 1630; c++)
            ShapeDic.Add(c, 1);
        ShapeDic.Add(1648, 1);
        // A code that falls in these ranges and is also listed as class 2 or 4 below would make
        // Add throw.
        for (int c = 1750; c <= 1773; c++)
            ShapeDic.Add(c, 1);

        // (2) Non-Joinable
        int[] nonJoinable =
        {
            1575, 1570, 1573, 1571, 1583, 1584, 1585, 1586, 1688, 1608, 1572, 1577, 1728,
            1672, 1676, 1677, 1678, 1722, 1733, 1734, 1735, 1736, 1737, 1739, 1746, 1747
        };
        // A class-2 letter takes its final form after a joining letter, but the letter after it is
        // shaped as if nothing joinable came before it.
        foreach (int c in nonJoinable)
            ShapeDic.Add(c, 2);

        // (4) Full-Joinable
        int[] fullJoinable =
        {
            1609, 1576, 1662, 1578, 1579, 1580, 1670, 1581, 1582, 1587, 1588, 1589, 1590, 1591,
            1592, 1593, 1594, 1601, 1602, 1705, 1604, 1605, 1606, 1607, 1740, 1574, 1610, 1603,
            1657, 1658, 1659, 1663, 1711, 1664, 1667, 1668, 1671, 1700, 1702, 1709, 1713, 1715, 1723,
            1726, 1729, 1744
        };
        // Class-4 letters can take all four forms. 1609 is in this list, but the render methods
        // write fixed characters for its initial and medial forms, and for its isolated form at
        // index 0, instead of CharDic offsets.
        foreach (int c in fullJoinable)
            ShapeDic.Add(c, 4);

        // paired signs, both directions
        int[] signPairs =
        {
            11816, 11817,  171, 187,  8249, 8250,  8317, 8318,  8333, 8334,  10096, 10097,
            10098, 10099,  10100, 10101,  10088, 10089,  10090, 10091,  10092, 10093,  10094, 10095,
            64830, 64831,  65124, 65125,  65113, 65114,  65115, 65116,  65117, 65118,  65376, 65375,
            65288, 65289,  65308, 65310,  40, 41,  60, 62,  91, 93,  123, 125
        };
        // Each pair is registered from both ends, so IsPairedSign answers true for either sign of
        // the pair.
        for (int k = 0; k < signPairs.Length; k += 2)
        {
            pairedSignDic.Add(signPairs[k], signPairs[k + 1]);
            // A code appearing in two different pairs would be added twice and throw.
            pairedSignDic.Add(signPairs[k + 1], signPairs[k]);
        }
    }
    #endregion
    #region RenderStrSingleLine
    /// <summary>
    /// RenderStrSingleLine.
    /// 
    /// RenderStrSingleLine Render portion of str between StartIndex and StartIndex+Len
    /// </summary>
    public static string RenderStrSingleLine(string str, NumberMode numberMode , int StartIndex , int Len , out int[] replacementMap)
    {
        // One entry per slot of charArr, recording which index of str produced that slot. A
        // ligature keeps only its first source index. Entries move with their chars through the
        // reversals and the final compaction, so after return replacementMap[k] is the source
        // index of output char k.
        replacementMap = new int[str.Length];

        // Sized to the whole of str even when only a portion is rendered. Slots that are never
        // written stay '\0' and are removed at the end.
        char[] charArr = new char[str.Length];
        CharProperties NextChar = new CharProperties(0, 0),
                       CurrentChar = new CharProperties(0, 0),
                       PreviousChar = new CharProperties(0, 0);

        // The reverse index starts at the last slot, so the first rendered source char lands at
        // the end and the line comes out in visual right-to-left order. Example: with str length
        // 10, StartIndex 2 and Len 5, source chars 2..6 land in slots 9..5 and slots 0..4 stay
        // '\0'. A portion that runs past str makes str[...] throw, which the catch turns into
        // message text.
        int StartIterationIndex      = StartIndex,
            StopIterationIndex       = StartIndex + Len,
            iStringReverseIterartion = charArr.Length - 1;    // reverse iterator for string => iStringReverseIterartion     Fill from last to first

        // An exception inside either pass ends the render, and the method returns the exception's
        // Message instead of rendered text. replacementMap then keeps its full str.Length size and
        // is not compacted.
        try
        {
            for (; StartIterationIndex < StopIterationIndex; StartIterationIndex++, iStringReverseIterartion--)
            {
                // Recorded before any ligature or shaping decision, so a slot always knows its
                // source index even when later chars are absorbed into it.
                replacementMap[iStringReverseIterartion] = StartIterationIndex;

                CurrentChar.Value = str[StartIterationIndex];    // EndValue -------------------------
                // The lookup uses the raw code before any digit conversion. A miss sets Shape to
                // 0, which sends the char to the plain copy at the end of the shaping chain.
                ShapeDic.TryGetValue(CurrentChar.Value, out CurrentChar.Shape);    // Shape using of ShapeDic                                                  <<------------
                // Number Mode
                if (numberMode == NumberMode.PersianMode1 && CurrentChar.Value > 47 && CurrentChar.Value < 58)
                    CurrentChar.Value += 1584;
                // numberMode holds a single value, so at most one of the two digit shifts applies,
                // for example '5' (53) + 1728 = 1781.
                if (numberMode == NumberMode.PersianMode2 && CurrentChar.Value > 47 && CurrentChar.Value < 58)
                    CurrentChar.Value += 1728;

                // NextChar
                int TraceLastFromStart = 1;
                // Looks for the next letter in str, stepping past class-1 marks. Because it reads
                // str and not just the portion, a letter at the portion's right edge still joins
                // with a letter beyond it. Example: for [letter, mark, letter] at index 0, step 1
                // finds the mark, the loop repeats, and step 2 finds the letter.
                do
                {
                    // Stops when index + step reaches Length. For the last char of str the loop
                    // exits at once and NextChar keeps the value from the previous step, which is
                    // harmless because only the last-index branches follow and they ignore
                    // NextChar.
                    if (StartIterationIndex == charArr.Length - TraceLastFromStart)
                        break;

                    NextChar.Value = str[StartIterationIndex + TraceLastFromStart];     // EndValue ---------------
                    ShapeDic.TryGetValue(NextChar.Value , out NextChar.Shape);   // Shape using of ShapeDic         <<------------
                    TraceLastFromStart++;
                } while (NextChar.Shape == 1);

                // PreviousChar
                TraceLastFromStart = 1;
                // Mirror search for the previous letter, also skipping marks and also reading
                // outside the portion.
                do
                {
                    // Stops when index - step would be negative. At index 0 PreviousChar keeps its
                    // earlier value (shape 0 on the first step), which the index-0 branches
                    // ignore.
                    if (StartIterationIndex <= TraceLastFromStart - 1)
                        break;

                    PreviousChar.Value = str[StartIterationIndex - TraceLastFromStart];     // EndValue ---------------
                    ShapeDic.TryGetValue(PreviousChar.Value, out PreviousChar.Shape);   // Shape using of ShapeDic           <<------------
                    TraceLastFromStart++;
                } while (PreviousChar.Shape == 1);

                // Replacements
                // ------- Riali Sign -------
                if (CurrentChar.Value == 1585 && StartIterationIndex + 3 < str.Length)
                {
                    // Four specific codes in a row are candidates for the single ligature
                    // character written below.
                    if (str[StartIterationIndex + 1] == 1610 && str[StartIterationIndex + 2] == 1575 && str[StartIterationIndex + 3] == 1604)
                    {
                        byte nextShape = 0;
                        // The ligature is used when the sequence ends str or the code after it has
                        // no ShapeDic entry (a space or a Latin letter, for instance). When the
                        // next code has any entry, including a class-1 mark, the four codes fall
                        // through and are shaped one by one.
                        if (StartIterationIndex + 4 >= str.Length || ShapeDic.TryGetValue(str[StartIterationIndex + 4], out nextShape) == false || (nextShape == 4 && nextShape == 2))
                        {
                            // Only one slot is written for four source chars, so three slots at
                            // the front of charArr stay '\0' until compaction.
                            charArr[iStringReverseIterartion] = '\uFDFC';
                            // Together with the loop's own increment this skips all four source
                            // chars, while the reverse index moves back only once.
                            StartIterationIndex += 3;
                            continue;
                        };
                    };
                };
                // ------- lam-alef -------
                if (CurrentChar.Value == 1604 && StartIterationIndex + 1 < str.Length)
                {
                    // Lam followed by this alef becomes one ligature. The joined form is chosen
                    // only when the previous letter is class 4; any other neighbour, including
                    // code 1600, gives the isolated form.
                    if (str[StartIterationIndex + 1] == 1575)
                    {
                        // Example: with a class-4 letter before the lam, the output slot gets the
                        // second of the two ligature forms.
                        if (PreviousChar.Shape != 4)
                            charArr[iStringReverseIterartion] = '\uFEFB';//الف
                        else
                            charArr[iStringReverseIterartion] = '\uFEFC';//ا
                        // Consumes the alef as well, leaving one '\0' slot for compaction. The map
                        // keeps the lam's source index.
                        StartIterationIndex++;
                        continue;
                    }
                    else if (str[StartIterationIndex + 1] == 1573)
                    {
                        // Same choice for the next alef variant (1573), and the two branches after
                        // it handle 1571 and 1570 the same way.
                        if (PreviousChar.Shape != 4)
                            charArr[iStringReverseIterartion] = '\uFEF9';//الف با همزه پایین
                        else
                            charArr[iStringReverseIterartion] = '\uFEFA';//ا
                        StartIterationIndex++;
                        continue;
                    }
                    else if (str[StartIterationIndex + 1] == 1571)
                    {
                        if (PreviousChar.Shape != 4)
                            charArr[iStringReverseIterartion] = '\uFEF7';//الف با همزه بالا
                        else
                            charArr[iStringReverseIterartion] = '\uFEF8';//ا
                        StartIterationIndex++;
                        continue;
                    }
                    else if (str[StartIterationIndex + 1] == 1570)
                    {
                        if (PreviousChar.Shape != 4)
                            charArr[iStringReverseIterartion] = '\uFEF5';//الف با مد
                        else
                            charArr[iStringReverseIterartion] = '\uFEF6';//ا
                        StartIterationIndex++;
                        continue;
                    };
                };
                // Shaping
                if (CurrentChar.Shape == 4)
                {
                    // Index 0 of str, not StartIndex, so a portion that starts later never takes
                    // this branch. With no letter before it, the letter becomes initial when the
                    // next letter is class 2 or 4 or is 1600, and isolated otherwise. Example:
                    // 1576 before a class-4 letter gives 65167+2 = 65169.
                    if (StartIterationIndex == 0)
                    {
                        // Code 1600 has no ShapeDic entry but is still accepted as a joining
                        // neighbour here and in the checks below.
                        if (NextChar.Shape == 2 || NextChar.Shape == 4 || NextChar.Value == 1600)
                        {
                            // 1609 is written as a fixed character here instead of CharDic value +
                            // 2, and as a different fixed character in the isolated case.
                            if (CurrentChar.Value != 1609)
                                charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 2); // Shape=2
                            else
                                charArr[iStringReverseIterartion] = '\uFBE8';
                        }
                        else
                        {
                            if (CurrentChar.Value != 1609)
                                charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]); // Shape=1
                            else
                                charArr[iStringReverseIterartion] = '\uFEEF';
                        }
                    }
                    else if (StartIterationIndex == charArr.Length - 1)
                    {
                        // Last index of str: there is no next letter, so the choice is final (+1)
                        // when the previous letter joins and isolated otherwise. Example: 1576
                        // after a class-4 letter becomes 65168.
                        if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                            charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 1);        // Shape=0
                        else
                            charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);            // Shape=1
                    }
                    else
                    {
                        // Middle of str, with four outcomes: both neighbours joining gives medial
                        // (+3), only the next gives initial (+2), only the previous gives final
                        // (+1), and neither gives isolated. Example: 1576 between two class-4
                        // letters becomes 65170.
                        if (NextChar.Shape == 2 || NextChar.Shape == 4 || NextChar.Value == 1600)
                        {
                            // The previous letter joins too, so this letter connects on both sides
                            // and gets the medial form.
                            if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                            {
                                if (CurrentChar.Value != 1609)
                                    charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 3);      // Shape=3
                                else
                                    charArr[iStringReverseIterartion] = '\uFBE9';
                            }
                            else
                            {
                                if (CurrentChar.Value != 1609)
                                    charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 2);      // Shape=2
                                else
                                    charArr[iStringReverseIterartion] = '\uFBE8';
                            }
                        }
                        else
                        if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                            charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 1);      // Shape=0
                        else
                        charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);          // Shape=1
                    }
                }
                else
                    if (CurrentChar.Shape == 2)
                {
                    // Class-2 letters only accept a join from the letter before them. At index 0,
                    // or after a letter that is not class 4 and not 1600, they stay isolated.
                    // Example: 1575 maps to 65165 and becomes 65166 after a class-4 letter.
                    if (StartIterationIndex == 0)
                        charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);          // Shape=1
                    else
                    if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                        charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 1);      // Shape=0
                    else
                    charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);          // Shape=1
                }
                else
                {
                    // Class 0 and 1 codes are copied unchanged: spaces, Latin text, brackets,
                    // marks and converted digits.
                    charArr[iStringReverseIterartion] = (char)CurrentChar.Value;
                }
            }

            // Second pass: charArr now holds the line reversed, so every left-to-right stretch
            // reads backwards. Each run found below is reversed in place to restore its order,
            // while right-to-left text stays reversed. StartFix and EndFix bound the pending run.
            // Stop means a scan ended on a stop character, and StopSeq means a scan examined at
            // least one position. Example: "ab" inside Persian text reads "ba" after the first
            // pass and "ab" after this one.
            int StartFix = -1, EndFix = -1;
            bool Stop = false, StopSeq = false;
            int iIteratorHead = 1;
            // formatingDataSeek describes position i. formatingDataSeekSeq describes the positions
            // scanned ahead, and its state survives the outer iteration because the paired-sign
            // adjustment at the bottom reads it.
            FormatingData formatingDataSeek = new FormatingData(),
                          formatingDataSeekSeq = new FormatingData();
           // The '\0' slots at the front of charArr are still present here. They are not spaces,
           // paired signs or right-to-left characters, so they are classed like left-to-right
           // characters.
           for (int i = 0; i < charArr.Length; i++)
            {
                // Has to run before the start test, which reads isRightToLeft and isPairedSign for
                // i.
                formatingDataSeek.Calculate(ref charArr, i);
                // A run may start at a left-to-right character; at a space whose next non-space
                // character is not right-to-left, or whose stretch to the next sign has no
                // right-to-left text; or at a paired sign that is not a split start or that
                // IsJoinableStart accepts.
                if ((!formatingDataSeek.isRightToLeft && !formatingDataSeek.isPairedSign && charArr[i] != ' ')     // LeftToRight character
                    || (charArr[i] == ' ' && (!formatingDataSeek.TraceIsSpace(ref charArr, i).RightToLeft || !formatingDataSeek.TraceToPairedSign(ref charArr, i + 1).RightToLeft))     // ' '
                    || (formatingDataSeek.isPairedSign && !formatingDataSeek.IsSplitPairedSignStart(ref charArr , i) || (formatingDataSeek.isPairedSign && formatingDataSeek.IsJoinableStart(ref charArr , i))))                  // PairedSign
                {
                    iIteratorHead = 1;
                    // Scans ahead from i+1 until a stop or the end of the array. When i is the
                    // last index the body never runs.
                    for (; iIteratorHead + i < charArr.Length; iIteratorHead++)
                    {
                        // Recalculated on the scanned position so that IsSplitPairedSignEnd below
                        // reads traces for that same position.
                        formatingDataSeekSeq.Calculate(ref charArr, i + iIteratorHead);

                        // Stays set for the rest of the outer step. When the scan body never runs,
                        // StopSeq keeps whatever value it had before.
                        StopSeq = true;
                        // Stop condition
                        if (formatingDataSeekSeq.isRightToLeft    // Stop
                            || (formatingDataSeekSeq.isPairedSign && !formatingDataSeekSeq.IsJoinablePairedSign(ref charArr, ref i, ref iIteratorHead) && formatingDataSeekSeq.IsSplitPairedSignEnd(ref charArr , i + iIteratorHead)))     // Stop
                        {
                            // The stop fires on a right-to-left character, or on a paired sign
                            // that IsJoinablePairedSign cannot extend and that
                            // IsSplitPairedSignEnd accepts. IsJoinablePairedSign may move
                            // iIteratorHead forward, and it is called only for paired signs
                            // because && short-circuits.
                            Stop = true;
                            // The run ends one before the stopping char. Example: i = 3 with the
                            // stop at offset 4 (index 7) gives EndFix 6.
                            EndFix = i + (iIteratorHead - 1);
                            break;
                        }
                    };
                };
                // The first scan of a run fixes StartFix and moves i to the last position scanned,
                // so the for loop's i++ resumes after the run. Example: i = 3 with offset 4 gives
                // i = 6 and the next step at 7. If the scan ran to the end, i becomes Length-1.
                if (StopSeq)
                    if (StartFix == -1)
                    {
                        StartFix = i; i = (i + iIteratorHead) - 1;
                    };
                // A scan that reached the end without a stop closes its run at the last index.
                // Example: Latin "ab" in slots 8..9 of a 10-slot array gives StartFix 8, i = 9 and
                // EndFix 9.
                if (i == charArr.Length - 1)
                    if (StopSeq)
                        if (!Stop)
                        EndFix = i;
                // save replacements
                if (EndFix > -1 && StartFix == EndFix)
                {
                    // A run of one character needs no reversal, so the state is only reset.
                    StartFix = -1; EndFix = -1; Stop = false; StopSeq = false;
                }
                if (EndFix > -1 && StartFix < EndFix)
                {
                    // Swaps the two ends and moves them inward. The XOR swap zeroes a char if both
                    // indices are equal, and the StartFix < EndFix guard keeps them distinct.
                    for (; StartFix < EndFix; StartFix++, EndFix--)
                    {
                        // Three XORs exchange charArr[StartFix] and charArr[EndFix] without a
                        // temporary variable.
                        charArr[StartFix] ^= charArr[EndFix]; charArr[EndFix] ^= charArr[StartFix]; charArr[StartFix] ^= charArr[EndFix];
                        // The map entries get the same exchange, so each entry stays with its
                        // char.
                        replacementMap[StartFix] ^= replacementMap[EndFix]; replacementMap[EndFix] ^= replacementMap[StartFix]; replacementMap[StartFix] ^= replacementMap[EndFix];
                    }
                    StartFix = -1; EndFix = -1; Stop = false; StopSeq = false;
                };
                // Reads the state left by the last Calculate of the scan: if that position was a
                // paired sign that ends a split, i is adjusted around it. The flag is cleared so
                // the adjustment does not fire again before the next Calculate sets it.
                if (formatingDataSeekSeq.isPairedSign && formatingDataSeekSeq.IsSplitPairedSignEnd(ref charArr , i + iIteratorHead))
                {
                    // This increment makes the outer loop skip one position. Each i-- below
                    // cancels one step, so the next iteration may land on the skipped position or
                    // revisit i.
                    i++;
                    // Clearing the flag also keeps a later outer iteration, which may not run a
                    // scan at all, from reusing this stale sign.
                    formatingDataSeekSeq.isPairedSign = false;
                    // lastCondition for split numbers for example :  (1234) <== making spaces between numbers
                    if (!formatingDataSeek.IsSplitPairedSignStart(ref charArr , i) && formatingDataSeekSeq.TraceToPairedSign(ref charArr , i + iIteratorHead).NextValue == charArr.Length - 2)
                        i--;
                    // firstReverserCondition for split numbers for example :  (1234) <== making spaces between numbers
                    // (
                    if (formatingDataSeek.IsJoinableStart(ref charArr, i))
                        i--;
                }
            };
        }
        catch (Exception e)
        {
            // Error text replaces the rendered line; callers cannot tell it apart from output by
            // type.
            return e.Message;
        };
        // drop the slots that a ligature (or the portion) left empty, with their map entries
        int filled = 0;
        // A stable left shift: each non-'\0' char and its map entry move down to position filled,
        // keeping their order. Any '\0' that was in the input is dropped as well. Example:
        // [\0,\0,x,y] becomes [x,y] with filled = 2.
        for (int i = 0; i < charArr.Length; i++)
            if (charArr[i] != '\0') { charArr[filled] = charArr[i]; replacementMap[filled++] = replacementMap[i]; }
        // Both arrays are cut to the same length, so replacementMap.Length equals the length of
        // the returned string.
        Array.Resize(ref charArr, filled);
        Array.Resize(ref replacementMap, filled);
        // Built after compaction, so the string contains no '\0'.
        return new string(charArr);
    }
    /// <summary>
    /// Same two passes as the replacementMap overload, without the map. The methods share no code,
    /// so a change to the shaping or reordering rules in one does not reach the others.
    /// </summary>
    public static string RenderStrSingleLine(string str, NumberMode numberMode, int StartIndex, int Len)
    {
        // As before, the array spans all of str; only slots for the portion are written, and the
        // rest stay '\0'.
        char[] charArr = new char[str.Length];
        CharProperties NextChar = new CharProperties(0, 0),
                       CurrentChar = new CharProperties(0, 0),
                       PreviousChar = new CharProperties(0, 0);

        int StartIterationIndex = StartIndex,
            StopIterationIndex = StartIndex + Len,
            iStringReverseIterartion = charArr.Length - 1;    // reverse iterator for string => iStringReverseIterartion     Fill from last to first

        try
        {
            for (; StartIterationIndex < StopIterationIndex; StartIterationIndex++, iStringReverseIterartion--)
            {
                CurrentChar.Value = str[StartIterationIndex];    // EndValue -------------------------
                ShapeDic.TryGetValue(CurrentChar.Value, out CurrentChar.Shape);    // Shape using of ShapeDic                                                  <<------------
                // Number Mode
                if (numberMode == NumberMode.PersianMode1 && CurrentChar.Value > 47 && CurrentChar.Value < 58)
                    CurrentChar.Value += 1584;
                if (numberMode == NumberMode.PersianMode2 && CurrentChar.Value > 47 && CurrentChar.Value < 58)
                    CurrentChar.Value += 1728;

                // NextChar
                int TraceLastFromStart = 1;
                do
                {
                    // Neighbour lookups read str beyond StartIndex + Len, so letters just outside
                    // the portion still affect the forms chosen inside it.
                    if (StartIterationIndex == charArr.Length - TraceLastFromStart)
                        break;

                    NextChar.Value = str[StartIterationIndex + TraceLastFromStart];     // EndValue ---------------
                    ShapeDic.TryGetValue(NextChar.Value, out NextChar.Shape);   // Shape using of ShapeDic         <<------------
                    TraceLastFromStart++;
                } while (NextChar.Shape == 1);

                // PreviousChar
                TraceLastFromStart = 1;
                do
                {
                    if (StartIterationIndex <= TraceLastFromStart - 1)
                        break;

                    PreviousChar.Value = str[StartIterationIndex - TraceLastFromStart];     // EndValue ---------------
                    ShapeDic.TryGetValue(PreviousChar.Value, out PreviousChar.Shape);   // Shape using of ShapeDic           <<------------
                    TraceLastFromStart++;
                } while (PreviousChar.Shape == 1);

                // Replacements
                // ------- Riali Sign -------
                if (CurrentChar.Value == 1585 && StartIterationIndex + 3 < str.Length)
                {
                    if (str[StartIterationIndex + 1] == 1610 && str[StartIterationIndex + 2] == 1575 && str[StartIterationIndex + 3] == 1604)
                    {
                        byte nextShape = 0;
                        // The same condition as in the map overload: the ligature is written only
                        // at the end of str or before a code with no ShapeDic entry.
                        if (StartIterationIndex + 4 >= str.Length || ShapeDic.TryGetValue(str[StartIterationIndex + 4], out nextShape) == false || (nextShape == 4 && nextShape == 2))
                        {
                            charArr[iStringReverseIterartion] = '\uFDFC';
                            StartIterationIndex += 3;
                            continue;
                        };
                    };
                };
                // ------- lam-alef -------
                if (CurrentChar.Value == 1604 && StartIterationIndex + 1 < str.Length)
                {
                    // Lam-alef handling matches the map overload, consuming two source chars per
                    // output slot.
                    if (str[StartIterationIndex + 1] == 1575)
                    {
                        if (PreviousChar.Shape != 4)
                            charArr[iStringReverseIterartion] = '\uFEFB';//الف
                        else
                            charArr[iStringReverseIterartion] = '\uFEFC';//ا
                        StartIterationIndex++;
                        continue;
                    }
                    else if (str[StartIterationIndex + 1] == 1573)
                    {
                        if (PreviousChar.Shape != 4)
                            charArr[iStringReverseIterartion] = '\uFEF9';//الف با همزه پایین
                        else
                            charArr[iStringReverseIterartion] = '\uFEFA';//ا
                        StartIterationIndex++;
                        continue;
                    }
                    else if (str[StartIterationIndex + 1] == 1571)
                    {
                        if (PreviousChar.Shape != 4)
                            charArr[iStringReverseIterartion] = '\uFEF7';//الف با همزه بالا
                        else
                            charArr[iStringReverseIterartion] = '\uFEF8';//ا
                        StartIterationIndex++;
                        continue;
                    }
                    else if (str[StartIterationIndex + 1] == 1570)
                    {
                        if (PreviousChar.Shape != 4)
                            charArr[iStringReverseIterartion] = '\uFEF5';//الف با مد
                        else
                            charArr[iStringReverseIterartion] = '\uFEF6';//ا
                        StartIterationIndex++;
                        continue;
                    };
                };
                // Shaping
                if (CurrentChar.Shape == 4)
                {
                    // Again index 0 and Length-1 refer to str itself, so the edge forms follow the
                    // string's ends rather than the portion's.
                    if (StartIterationIndex == 0)
                    {
                        if (NextChar.Shape == 2 || NextChar.Shape == 4 || NextChar.Value == 1600)
                        {
                            if (CurrentChar.Value != 1609)
                                charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 2); // Shape=2
                            else
                                charArr[iStringReverseIterartion] = '\uFBE8';
                        }
                        else
                        {
                            if (CurrentChar.Value != 1609)
                                charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]); // Shape=1
                            else
                                charArr[iStringReverseIterartion] = '\uFEEF';
                        }
                    }
                    else if (StartIterationIndex == charArr.Length - 1)
                    {
                        if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                            charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 1);        // Shape=0
                        else
                            charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);            // Shape=1
                    }
                    else
                    {
                        if (NextChar.Shape == 2 || NextChar.Shape == 4 || NextChar.Value == 1600)
                        {
                            if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                            {
                                if (CurrentChar.Value != 1609)
                                    charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 3);      // Shape=3
                                else
                                    charArr[iStringReverseIterartion] = '\uFBE9';
                            }
                            else
                            {
                                if (CurrentChar.Value != 1609)
                                    charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 2);      // Shape=2
                                else
                                    charArr[iStringReverseIterartion] = '\uFBE8';
                            }
                        }
                        else
                        if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                            charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 1);      // Shape=0
                        else
                            charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);          // Shape=1
                    }
                }
                else
                    if (CurrentChar.Shape == 2)
                {
                    if (StartIterationIndex == 0)
                        charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);          // Shape=1
                    else
                    if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                        charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 1);      // Shape=0
                    else
                        charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);          // Shape=1
                }
                else
                {
                    charArr[iStringReverseIterartion] = (char)CurrentChar.Value;
                }
            }

            int StartFix = -1, EndFix = -1;
            bool Stop = false, StopSeq = false;
            int iIteratorHead = 1;
            FormatingData formatingDataSeek = new FormatingData(),
                          formatingDataSeekSeq = new FormatingData();
            // Reordering runs over the whole array, including the '\0' slots for chars outside the
            // portion.
            for (int i = 0; i < charArr.Length; i++)
            {
                formatingDataSeek.Calculate(ref charArr, i);
                if ((!formatingDataSeek.isRightToLeft && !formatingDataSeek.isPairedSign && charArr[i] != ' ')     // LeftToRight character
                    || (charArr[i] == ' ' && (!formatingDataSeek.TraceIsSpace(ref charArr, i).RightToLeft || !formatingDataSeek.TraceToPairedSign(ref charArr, i + 1).RightToLeft))     // ' '
                    || (formatingDataSeek.isPairedSign && !formatingDataSeek.IsSplitPairedSignStart(ref charArr, i) || (formatingDataSeek.isPairedSign && formatingDataSeek.IsJoinableStart(ref charArr, i))))                  // PairedSign
                {
                    iIteratorHead = 1;
                    for (; iIteratorHead + i < charArr.Length; iIteratorHead++)
                    {
                        formatingDataSeekSeq.Calculate(ref charArr, i + iIteratorHead);

                        StopSeq = true;
                        // Stop condition
                        if (formatingDataSeekSeq.isRightToLeft    // Stop
                            || (formatingDataSeekSeq.isPairedSign && !formatingDataSeekSeq.IsJoinablePairedSign(ref charArr, ref i, ref iIteratorHead) && formatingDataSeekSeq.IsSplitPairedSignEnd(ref charArr, i + iIteratorHead)))     // Stop
                        {
                            Stop = true;
                            EndFix = i + (iIteratorHead - 1);
                            break;
                        }
                    };
                };
                if (StopSeq)
                    if (StartFix == -1)
                    {
                        StartFix = i; i = (i + iIteratorHead) - 1;
                    };
                if (i == charArr.Length - 1)
                    if (StopSeq)
                        if (!Stop)
                            EndFix = i;
                // save replacements
                if (EndFix > -1 && StartFix == EndFix)
                {
                    StartFix = -1; EndFix = -1; Stop = false; StopSeq = false;
                }
                if (EndFix > -1 && StartFix < EndFix)
                {
                    for (; StartFix < EndFix; StartFix++, EndFix--)
                    {
                        // Plain XOR swap of the run's ends; there is no map to keep in step here.
                        charArr[StartFix] ^= charArr[EndFix]; charArr[EndFix] ^= charArr[StartFix]; charArr[StartFix] ^= charArr[EndFix];
                    }
                    StartFix = -1; EndFix = -1; Stop = false; StopSeq = false;
                };
                if (formatingDataSeekSeq.isPairedSign && formatingDataSeekSeq.IsSplitPairedSignEnd(ref charArr, i + iIteratorHead))
                {
                    i++;
                    formatingDataSeekSeq.isPairedSign = false;
                    // lastCondition for split numbers for example :  (1234) <== making spaces between numbers
                    if (!formatingDataSeek.IsSplitPairedSignStart(ref charArr, i) && formatingDataSeekSeq.TraceToPairedSign(ref charArr, i + iIteratorHead).NextValue == charArr.Length - 2)
                        i--;
                    // firstReverserCondition for split numbers for example :  (1234) <== making spaces between numbers
                    // (
                    if (formatingDataSeek.IsJoinableStart(ref charArr, i))
                        i--;
                }
            }
        }
        catch (Exception e)
        {
            // Exceptions such as an out-of-range portion come back as message text.
            return e.Message;
        };
        // Removes every '\0' slot, which covers both the region before the portion and the slots
        // freed by ligatures.
        return new string(charArr).Replace("\0", "");  // drop the slots that a ligature (or the portion) left empty
    }
    public static string RenderStrSingleLine(string str, NumberMode numberMode)
    {
        // Renders all of str, so the index-0 and last-index branches coincide with the line's real
        // ends.
        char[] charArr = new char[str.Length];
        CharProperties NextChar = new CharProperties(0, 0),
                       CurrentChar = new CharProperties(0, 0),
                       PreviousChar = new CharProperties(0, 0);

        // The reverse index starts at the last slot; with no portion, only ligatures leave '\0'
        // slots.
        int StartIterationIndex = 0,
            StopIterationIndex = str.Length,
            iStringReverseIterartion = charArr.Length - 1;    // reverse iterator for string => iStringReverseIterartion     Fill from last to first

        try
        {
            for (; StartIterationIndex < StopIterationIndex; StartIterationIndex++, iStringReverseIterartion--)
            {
                CurrentChar.Value = str[StartIterationIndex];    // EndValue -------------------------
                ShapeDic.TryGetValue(CurrentChar.Value, out CurrentChar.Shape);    // Shape using of ShapeDic                                                  <<------------
                // Number Mode
                if (numberMode == NumberMode.PersianMode1 && CurrentChar.Value > 47 && CurrentChar.Value < 58)
                    CurrentChar.Value += 1584;
                if (numberMode == NumberMode.PersianMode2 && CurrentChar.Value > 47 && CurrentChar.Value < 58)
                    CurrentChar.Value += 1728;

                // NextChar
                int TraceLastFromStart = 1;
                do
                {
                    if (StartIterationIndex == charArr.Length - TraceLastFromStart)
                        break;

                    NextChar.Value = str[StartIterationIndex + TraceLastFromStart];     // EndValue ---------------
                    ShapeDic.TryGetValue(NextChar.Value, out NextChar.Shape);   // Shape using of ShapeDic         <<------------
                    TraceLastFromStart++;
                } while (NextChar.Shape == 1);

                // PreviousChar
                TraceLastFromStart = 1;
                do
                {
                    if (StartIterationIndex <= TraceLastFromStart - 1)
                        break;

                    PreviousChar.Value = str[StartIterationIndex - TraceLastFromStart];     // EndValue ---------------
                    ShapeDic.TryGetValue(PreviousChar.Value, out PreviousChar.Shape);   // Shape using of ShapeDic           <<------------
                    TraceLastFromStart++;
                } while (PreviousChar.Shape == 1);

                // Replacements
                // ------- Riali Sign -------
                if (CurrentChar.Value == 1585 && StartIterationIndex + 3 < str.Length)
                {
                    if (str[StartIterationIndex + 1] == 1610 && str[StartIterationIndex + 2] == 1575 && str[StartIterationIndex + 3] == 1604)
                    {
                        byte nextShape = 0;
                        if (StartIterationIndex + 4 >= str.Length || ShapeDic.TryGetValue(str[StartIterationIndex + 4], out nextShape) == false || (nextShape == 4 && nextShape == 2))
                        {
                            charArr[iStringReverseIterartion] = '\uFDFC';
                            StartIterationIndex += 3;
                            continue;
                        };
                    };
                };
                // ------- lam-alef -------
                if (CurrentChar.Value == 1604 && StartIterationIndex + 1 < str.Length)
                {
                    if (str[StartIterationIndex + 1] == 1575)
                    {
                        if (PreviousChar.Shape != 4)
                            charArr[iStringReverseIterartion] = '\uFEFB';//الف
                        else
                            charArr[iStringReverseIterartion] = '\uFEFC';//ا
                        StartIterationIndex++;
                        continue;
                    }
                    else if (str[StartIterationIndex + 1] == 1573)
                    {
                        if (PreviousChar.Shape != 4)
                            charArr[iStringReverseIterartion] = '\uFEF9';//الف با همزه پایین
                        else
                            charArr[iStringReverseIterartion] = '\uFEFA';//ا
                        StartIterationIndex++;
                        continue;
                    }
                    else if (str[StartIterationIndex + 1] == 1571)
                    {
                        if (PreviousChar.Shape != 4)
                            charArr[iStringReverseIterartion] = '\uFEF7';//الف با همزه بالا
                        else
                            charArr[iStringReverseIterartion] = '\uFEF8';//ا
                        StartIterationIndex++;
                        continue;
                    }
                    else if (str[StartIterationIndex + 1] == 1570)
                    {
                        if (PreviousChar.Shape != 4)
                            charArr[iStringReverseIterartion] = '\uFEF5';//الف با مد
                        else
                            charArr[iStringReverseIterartion] = '\uFEF6';//ا
                        StartIterationIndex++;
                        continue;
                    };
                };
                // Shaping
                if (CurrentChar.Shape == 4)
                {
                    if (StartIterationIndex == 0)
                    {
                        if (NextChar.Shape == 2 || NextChar.Shape == 4 || NextChar.Value == 1600)
                        {
                            if (CurrentChar.Value != 1609)
                                charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 2); // Shape=2
                            else
                                charArr[iStringReverseIterartion] = '\uFBE8';
                        }
                        else
                        {
                            if (CurrentChar.Value != 1609)
                                charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]); // Shape=1
                            else
                                charArr[iStringReverseIterartion] = '\uFEEF';
                        }
                    }
                    else if (StartIterationIndex == charArr.Length - 1)
                    {
                        if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                            charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 1);        // Shape=0
                        else
                            charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);            // Shape=1
                    }
                    else
                    {
                        if (NextChar.Shape == 2 || NextChar.Shape == 4 || NextChar.Value == 1600)
                        {
                            if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                            {
                                if (CurrentChar.Value != 1609)
                                    charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 3);      // Shape=3
                                else
                                    charArr[iStringReverseIterartion] = '\uFBE9';
                            }
                            else
                            {
                                if (CurrentChar.Value != 1609)
                                    charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 2);      // Shape=2
                                else
                                    charArr[iStringReverseIterartion] = '\uFBE8';
                            }
                        }
                        else
                        if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                            charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 1);      // Shape=0
                        else
                        charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);          // Shape=1
                    }
                }
                else
                    if (CurrentChar.Shape == 2)
                {
                    if (StartIterationIndex == 0)
                        charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);          // Shape=1
                    else
                    if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                        charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 1);      // Shape=0
                    else
                    charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);          // Shape=1
                }
                else
                {
                    charArr[iStringReverseIterartion] = (char)CurrentChar.Value;
                }
            }

            int StartFix = -1, EndFix = -1;
            bool Stop = false, StopSeq = false;
            int iIteratorHead = 1;
            FormatingData formatingDataSeek = new FormatingData(),
                          formatingDataSeekSeq = new FormatingData();
           for (int i = 0; i < charArr.Length; i++)
            {
                formatingDataSeek.Calculate(ref charArr, i);
                if ((!formatingDataSeek.isRightToLeft && !formatingDataSeek.isPairedSign && charArr[i] != ' ')     // LeftToRight character
                    || (charArr[i] == ' ' && (!formatingDataSeek.TraceIsSpace(ref charArr, i).RightToLeft || !formatingDataSeek.TraceToPairedSign(ref charArr, i + 1).RightToLeft))     // ' '
                    || (formatingDataSeek.isPairedSign && !formatingDataSeek.IsSplitPairedSignStart(ref charArr , i) || (formatingDataSeek.isPairedSign && formatingDataSeek.IsJoinableStart(ref charArr , i))))                  // PairedSign
                {
                    iIteratorHead = 1;
                    for (; iIteratorHead + i < charArr.Length; iIteratorHead++)
                    {
                        formatingDataSeekSeq.Calculate(ref charArr, i + iIteratorHead);

                        StopSeq = true;
                        // Stop condition
                        if (formatingDataSeekSeq.isRightToLeft    // Stop
                            || (formatingDataSeekSeq.isPairedSign && !formatingDataSeekSeq.IsJoinablePairedSign(ref charArr, ref i, ref iIteratorHead) && formatingDataSeekSeq.IsSplitPairedSignEnd(ref charArr , i + iIteratorHead)))     // Stop
                        {
                            Stop = true;
                            EndFix = i + (iIteratorHead - 1);
                            break;
                        }
                    };
                };
                if (StopSeq)
                    if (StartFix == -1)
                    {
                        StartFix = i; i = (i + iIteratorHead) - 1;
                    };
                if (i == charArr.Length - 1)
                    if (StopSeq)
                        if (!Stop)
                        EndFix = i;
                // save replacements
                if (EndFix > -1 && StartFix == EndFix)
                {
                    StartFix = -1; EndFix = -1; Stop = false; StopSeq = false;
                }
                if (EndFix > -1 && StartFix < EndFix)
                {
                    for (; StartFix < EndFix; StartFix++, EndFix--)
                    {
                        charArr[StartFix] ^= charArr[EndFix]; charArr[EndFix] ^= charArr[StartFix]; charArr[StartFix] ^= charArr[EndFix];
                    }
                    StartFix = -1; EndFix = -1; Stop = false; StopSeq = false;
                };
                if (formatingDataSeekSeq.isPairedSign && formatingDataSeekSeq.IsSplitPairedSignEnd(ref charArr , i + iIteratorHead))
                {
                    i++;
                    formatingDataSeekSeq.isPairedSign = false;
                    // lastCondition for split numbers for example :  (1234) <== making spaces between numbers
                    if (!formatingDataSeek.IsSplitPairedSignStart(ref charArr , i) && formatingDataSeekSeq.TraceToPairedSign(ref charArr , i + iIteratorHead).NextValue == charArr.Length - 2)
                        i--;
                    // firstReverserCondition for split numbers for example :  (1234) <== making spaces between numbers
                    // (
                    if (formatingDataSeek.IsJoinableStart(ref charArr, i))
                        i--;
                }
            }
        }
        catch (Exception e)
        {
            return e.Message;
        };
        // Ligature gaps are the only '\0' chars left to remove, apart from any '\0' in the input.
        return new string(charArr).Replace("\0", "");  // drop the slots that a ligature left empty
    }
    public static string RenderStrSingleLine(string str)
    {
        // Has no numberMode parameter: the digit check below adds 1584 unconditionally, which
        // matches PersianMode1 ('7' is 55, which becomes 1639). Otherwise it is identical to the
        // numberMode overload, including the lam-alef ligatures.
        char[] charArr = new char[str.Length];
        CharProperties NextChar = new CharProperties(0, 0),
                       CurrentChar = new CharProperties(0, 0),
                       PreviousChar = new CharProperties(0, 0);

        int StartIterationIndex = 0,
            StopIterationIndex = str.Length,
            iStringReverseIterartion = charArr.Length - 1;    // reverse iterator for string => iStringReverseIterartion     Fill from last to first

        try
        {
            for (; StartIterationIndex < StopIterationIndex; StartIterationIndex++, iStringReverseIterartion--)
            {
                CurrentChar.Value = str[StartIterationIndex];    // EndValue -------------------------
                ShapeDic.TryGetValue(CurrentChar.Value, out CurrentChar.Shape);    // Shape using of ShapeDic                                                  <<------------
                // Number Mode
                if (CurrentChar.Value > 47 && CurrentChar.Value < 58)
                    CurrentChar.Value += 1584;

                // NextChar
                int TraceLastFromStart = 1;
                do
                {
                    if (StartIterationIndex == charArr.Length - TraceLastFromStart)
                        break;

                    NextChar.Value = str[StartIterationIndex + TraceLastFromStart];     // EndValue ---------------
                    ShapeDic.TryGetValue(NextChar.Value , out NextChar.Shape);   // Shape using of ShapeDic         <<------------
                    TraceLastFromStart++;
                } while (NextChar.Shape == 1);

                // PreviousChar
                TraceLastFromStart = 1;
                do
                {
                    if (StartIterationIndex <= TraceLastFromStart - 1)
                        break;

                    PreviousChar.Value = str[StartIterationIndex - TraceLastFromStart];     // EndValue ---------------
                    ShapeDic.TryGetValue(PreviousChar.Value, out PreviousChar.Shape);   // Shape using of ShapeDic           <<------------
                    TraceLastFromStart++;
                } while (PreviousChar.Shape == 1);

                // Replacements
                // ------- Riali Sign -------
                if (CurrentChar.Value == 1585 && StartIterationIndex + 3 < str.Length)
                {
                    if (str[StartIterationIndex + 1] == 1610 && str[StartIterationIndex + 2] == 1575 && str[StartIterationIndex + 3] == 1604)
                    {
                        byte nextShape = 0;
                        if (StartIterationIndex + 4 >= str.Length || ShapeDic.TryGetValue(str[StartIterationIndex + 4], out nextShape) == false || (nextShape == 4 && nextShape == 2))
                        {
                            charArr[iStringReverseIterartion] = '\uFDFC';
                            StartIterationIndex += 3;
                            continue;
                        };
                    };
                };
                // ------- lam-alef -------
                if (CurrentChar.Value == 1604 && StartIterationIndex + 1 < str.Length)
                {
                    if (str[StartIterationIndex + 1] == 1575)
                    {
                        if (PreviousChar.Shape != 4)
                            charArr[iStringReverseIterartion] = '\uFEFB';//الف
                        else
                            charArr[iStringReverseIterartion] = '\uFEFC';//ا
                        StartIterationIndex++;
                        continue;
                    }
                    else if (str[StartIterationIndex + 1] == 1573)
                    {
                        if (PreviousChar.Shape != 4)
                            charArr[iStringReverseIterartion] = '\uFEF9';//الف با همزه پایین
                        else
                            charArr[iStringReverseIterartion] = '\uFEFA';//ا
                        StartIterationIndex++;
                        continue;
                    }
                    else if (str[StartIterationIndex + 1] == 1571)
                    {
                        if (PreviousChar.Shape != 4)
                            charArr[iStringReverseIterartion] = '\uFEF7';//الف با همزه بالا
                        else
                            charArr[iStringReverseIterartion] = '\uFEF8';//ا
                        StartIterationIndex++;
                        continue;
                    }
                    else if (str[StartIterationIndex + 1] == 1570)
                    {
                        if (PreviousChar.Shape != 4)
                            charArr[iStringReverseIterartion] = '\uFEF5';//الف با مد
                        else
                            charArr[iStringReverseIterartion] = '\uFEF6';//ا
                        StartIterationIndex++;
                        continue;
                    };
                };
                // Shaping
                if (CurrentChar.Shape == 4)
                {
                    if (StartIterationIndex == 0)
                    {
                        if (NextChar.Shape == 2 || NextChar.Shape == 4 || NextChar.Value == 1600)
                        {
                            if (CurrentChar.Value != 1609)
                                charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 2); // Shape=2
                            else
                                charArr[iStringReverseIterartion] = '\uFBE8';
                        }
                        else
                        {
                            if (CurrentChar.Value != 1609)
                                charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]); // Shape=1
                            else
                                charArr[iStringReverseIterartion] = '\uFEEF';
                        }
                    }
                    else if (StartIterationIndex == charArr.Length - 1)
                    {
                        if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                            charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 1);        // Shape=0
                        else
                            charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);            // Shape=1
                    }
                    else
                    {
                        if (NextChar.Shape == 2 || NextChar.Shape == 4 || NextChar.Value == 1600)
                        {
                            if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                            {
                                if (CurrentChar.Value != 1609)
                                    charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 3);      // Shape=3
                                else
                                    charArr[iStringReverseIterartion] = '\uFBE9';
                            }
                            else
                            {
                                if (CurrentChar.Value != 1609)
                                    charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 2);      // Shape=2
                                else
                                    charArr[iStringReverseIterartion] = '\uFBE8';
                            }
                        }
                        else
                        if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                            charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 1);      // Shape=0
                        else
                        charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);          // Shape=1
                    }
                }
                else
                    if (CurrentChar.Shape == 2)
                {
                    if (StartIterationIndex == 0)
                        charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);          // Shape=1
                    else
                    if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                        charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 1);      // Shape=0
                    else
                    charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);          // Shape=1
                }
                else
                {
                    charArr[iStringReverseIterartion] = (char)CurrentChar.Value;
                }
            }

            int StartFix = -1, EndFix = -1;
            bool Stop = false, StopSeq = false;
            int iIteratorHead = 1;
            FormatingData formatingDataSeek = new FormatingData(),
                          formatingDataSeekSeq = new FormatingData();
           for (int i = 0; i < charArr.Length; i++)
            {
                formatingDataSeek.Calculate(ref charArr, i);
                if ((!formatingDataSeek.isRightToLeft && !formatingDataSeek.isPairedSign && charArr[i] != ' ')     // LeftToRight character
                    || (charArr[i] == ' ' && (!formatingDataSeek.TraceIsSpace(ref charArr, i).RightToLeft || !formatingDataSeek.TraceToPairedSign(ref charArr, i + 1).RightToLeft))     // ' '
                    || (formatingDataSeek.isPairedSign && !formatingDataSeek.IsSplitPairedSignStart(ref charArr, i) || (formatingDataSeek.isPairedSign && formatingDataSeek.IsJoinableStart(ref charArr, i))))                  // PairedSign
                {
                    iIteratorHead = 1;
                    for (; iIteratorHead + i < charArr.Length; iIteratorHead++)
                    {
                        formatingDataSeekSeq.Calculate(ref charArr, i + iIteratorHead);

                        StopSeq = true;
                        // Stop condition
                        if (formatingDataSeekSeq.isRightToLeft    // Stop
                            || (formatingDataSeekSeq.isPairedSign && !formatingDataSeekSeq.IsJoinablePairedSign(ref charArr, ref i, ref iIteratorHead) && formatingDataSeekSeq.IsSplitPairedSignEnd(ref charArr, i + iIteratorHead)))     // Stop
                        {
                            Stop = true;
                            EndFix = i + (iIteratorHead - 1);
                            break;
                        }
                    };
                };
                if (StopSeq)
                    if (StartFix == -1)
                    {
                        StartFix = i; i = (i + iIteratorHead) - 1;
                    };
                if (i == charArr.Length - 1)
                    if (StopSeq)
                        if (!Stop)
                            EndFix = i;
                // save replacements
                if (EndFix > -1 && StartFix == EndFix)
                {
                    StartFix = -1; EndFix = -1; Stop = false; StopSeq = false;
                }
                if (EndFix > -1 && StartFix < EndFix)
                {
                    for (; StartFix < EndFix; StartFix++, EndFix--)
                    {
                        charArr[StartFix] ^= charArr[EndFix]; charArr[EndFix] ^= charArr[StartFix]; charArr[StartFix] ^= charArr[EndFix];
                    }
                    StartFix = -1; EndFix = -1; Stop = false; StopSeq = false;
                };
                if (formatingDataSeekSeq.isPairedSign && formatingDataSeekSeq.IsSplitPairedSignEnd(ref charArr, i + iIteratorHead))
                {
                    i++;
                    formatingDataSeekSeq.isPairedSign = false;
                    // lastCondition for split numbers for example :  (1234) <== making spaces between numbers
                    if (!formatingDataSeek.IsSplitPairedSignStart(ref charArr, i) && formatingDataSeekSeq.TraceToPairedSign(ref charArr, i + iIteratorHead).NextValue == charArr.Length - 2)
                        i--;
                    // firstReverserCondition for split numbers for example :  (1234) <== making spaces between numbers
                    // (
                    if (formatingDataSeek.IsJoinableStart(ref charArr, i))
                        i--;
                }
            }
        }
        catch (Exception e)
        {
            return e.Message;
        };
        return new string(charArr).Replace("\0", "");  // drop the slots that a ligature left empty
    }

    /// <summary>
    /// Convert String with arabic character to DisplayType for GUi
    /// </summary>
    public static string RenderStrForTextMesh(string str, NumberMode numberMode)
    {
        // Same two passes as RenderStrSingleLine with a numberMode, but without the lam-alef
        // ligature step. The four-code ligature check is still applied.
        char[] charArr = new char[str.Length];
        CharProperties NextChar = new CharProperties(0, 0),
                       CurrentChar = new CharProperties(0, 0),
                       PreviousChar = new CharProperties(0, 0);

        int StartIterationIndex = 0,
            StopIterationIndex = str.Length,
            iStringReverseIterartion = charArr.Length - 1;    // reverse iterator for string => iStringReverseIterartion     Fill from last to first

        try
        {
            for (; StartIterationIndex < StopIterationIndex; StartIterationIndex++, iStringReverseIterartion--)
            {
                CurrentChar.Value = str[StartIterationIndex];    // EndValue -------------------------
                ShapeDic.TryGetValue(CurrentChar.Value, out CurrentChar.Shape);    // Shape using of ShapeDic                                                  <<------------
                // Number Mode
                if (numberMode == NumberMode.PersianMode1 && CurrentChar.Value > 47 && CurrentChar.Value < 58)
                    CurrentChar.Value += 1584;
                if (numberMode == NumberMode.PersianMode2 && CurrentChar.Value > 47 && CurrentChar.Value < 58)
                    CurrentChar.Value += 1728;

                // NextChar
                int TraceLastFromStart = 1;
                do
                {
                    if (StartIterationIndex == charArr.Length - TraceLastFromStart)
                        break;

                    NextChar.Value = str[StartIterationIndex + TraceLastFromStart];     // EndValue ---------------
                    ShapeDic.TryGetValue(NextChar.Value , out NextChar.Shape);   // Shape using of ShapeDic         <<------------
                    TraceLastFromStart++;
                } while (NextChar.Shape == 1);

                // PreviousChar
                TraceLastFromStart = 1;
                do
                {
                    if (StartIterationIndex <= TraceLastFromStart - 1)
                        break;

                    PreviousChar.Value = str[StartIterationIndex - TraceLastFromStart];     // EndValue ---------------
                    ShapeDic.TryGetValue(PreviousChar.Value, out PreviousChar.Shape);   // Shape using of ShapeDic           <<------------
                    TraceLastFromStart++;
                } while (PreviousChar.Shape == 1);

                // Replacements
                // ------- Riali Sign -------
                if (CurrentChar.Value == 1585 && StartIterationIndex + 3 < str.Length)
                {
                    if (str[StartIterationIndex + 1] == 1610 && str[StartIterationIndex + 2] == 1575 && str[StartIterationIndex + 3] == 1604)
                    {
                        byte nextShape = 0;
                        if (StartIterationIndex + 4 >= str.Length || ShapeDic.TryGetValue(str[StartIterationIndex + 4], out nextShape) == false || (nextShape == 4 && nextShape == 2))
                        {
                            charArr[iStringReverseIterartion] = '\uFDFC';
                            StartIterationIndex += 3;
                            continue;
                        };
                    };
                };
                // Shaping
                if (CurrentChar.Shape == 4)
                {
                    // Without the lam-alef step, lam arrives here and is shaped like any class-4
                    // letter, and a following alef takes the class-2 path on its own.
                    if (StartIterationIndex == 0)
                    {
                        if (NextChar.Shape == 2 || NextChar.Shape == 4 || NextChar.Value == 1600)
                        {
                            if (CurrentChar.Value != 1609)
                                charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 2); // Shape=2
                            else
                                charArr[iStringReverseIterartion] = '\uFBE8';
                        }
                        else
                        {
                            if (CurrentChar.Value != 1609)
                                charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]); // Shape=1
                            else
                                charArr[iStringReverseIterartion] = '\uFEEF';
                        }
                    }
                    else if (StartIterationIndex == charArr.Length - 1)
                    {
                        if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                            charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 1);        // Shape=0
                        else
                            charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);            // Shape=1
                    }
                    else
                    {
                        if (NextChar.Shape == 2 || NextChar.Shape == 4 || NextChar.Value == 1600)
                        {
                            if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                            {
                                if (CurrentChar.Value != 1609)
                                    charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 3);      // Shape=3
                                else
                                    charArr[iStringReverseIterartion] = '\uFBE9';
                            }
                            else
                            {
                                if (CurrentChar.Value != 1609)
                                    charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 2);      // Shape=2
                                else
                                    charArr[iStringReverseIterartion] = '\uFBE8';
                            }
                        }
                        else
                        if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                            charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 1);      // Shape=0
                        else
                        charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);          // Shape=1
                    }
                }
                else
                    if (CurrentChar.Shape == 2)
                {
                    if (StartIterationIndex == 0)
                        charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);          // Shape=1
                    else
                    if (PreviousChar.Shape == 4 || PreviousChar.Value == 1600)
                        charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value] + 1);      // Shape=0
                    else
                    charArr[iStringReverseIterartion] = (char)(CharDic[CurrentChar.Value]);          // Shape=1
                }
                else
                {
                    charArr[iStringReverseIterartion] = (char)CurrentChar.Value;
                }
            }

            int StartFix = -1, EndFix = -1;
            bool Stop = false, StopSeq = false;
            int iIteratorHead = 1;
            FormatingData formatingDataSeek = new FormatingData(),
                          formatingDataSeekSeq = new FormatingData();
            // Reordering is unchanged from the single-line renderers, so the output differs only
            // where lam-alef pairs occur.
            for (int i = 0; i < charArr.Length; i++)
            {
                formatingDataSeek.Calculate(ref charArr, i);

                if ((!formatingDataSeek.isRightToLeft && !formatingDataSeek.isPairedSign && charArr[i] != ' ')     // LeftToRight character
                    || (charArr[i] == ' ' && (!formatingDataSeek.TraceIsSpace(ref charArr, i).RightToLeft || !formatingDataSeek.TraceToPairedSign(ref charArr, i + 1).RightToLeft))     // ' '
                    || (formatingDataSeek.isPairedSign && !formatingDataSeek.IsSplitPairedSignStart(ref charArr, i) || (formatingDataSeek.isPairedSign && formatingDataSeek.IsJoinableStart(ref charArr, i))))                  // PairedSign
                {
                    iIteratorHead = 1;
                    for (; iIteratorHead + i < charArr.Length; iIteratorHead++)
                    {
                        formatingDataSeekSeq.Calculate(ref charArr, i + iIteratorHead);

                        StopSeq = true;
                        // Stop condition
                        if (formatingDataSeekSeq.isRightToLeft    // Stop
                            || (formatingDataSeekSeq.isPairedSign && !formatingDataSeekSeq.IsJoinablePairedSign(ref charArr, ref i, ref iIteratorHead) && formatingDataSeekSeq.IsSplitPairedSignEnd(ref charArr, i + iIteratorHead)))     // Stop
                        {
                            Stop = true;
                            EndFix = i + (iIteratorHead - 1);
                            break;
                        }
                    };
                };
                if (StopSeq)
                    if (StartFix == -1)
                    {
                        StartFix = i; i = (i + iIteratorHead) - 1;
                    };
                if (i == charArr.Length - 1)
                    if (StopSeq)
                        if (!Stop)
                            EndFix = i;
                // save replacements
                if (EndFix > -1 && StartFix == EndFix)
                {
                    StartFix = -1; EndFix = -1; Stop = false; StopSeq = false;
                }
                if (EndFix > -1 && StartFix < EndFix)
                {
                    for (; StartFix < EndFix; StartFix++, EndFix--)
                    {
                        // Same XOR swap as the other methods, written one step per line; the loop
                        // guard keeps the indices distinct.
                        charArr[StartFix] ^= charArr[EndFix];
                        charArr[EndFix] ^= charArr[StartFix];
                        charArr[StartFix] ^= charArr[EndFix];
                    }
                    StartFix = -1; EndFix = -1; Stop = false; StopSeq = false;
                };
                if (formatingDataSeekSeq.isPairedSign && formatingDataSeekSeq.IsSplitPairedSignEnd(ref charArr, i + iIteratorHead))
                {
                    i++;
                    formatingDataSeekSeq.isPairedSign = false;
                    // lastCondition for split numbers for example :  (1234) <== making spaces between numbers
                    if (!formatingDataSeek.IsSplitPairedSignStart(ref charArr, i) && formatingDataSeekSeq.TraceToPairedSign(ref charArr, i + iIteratorHead).NextValue == charArr.Length - 2)
                        i--;
                    // firstReverserCondition for split numbers for example :  (1234) <== making spaces between numbers
                    // (
                    if (formatingDataSeek.IsJoinableStart(ref charArr, i))
                        i--;
                }
            }
        }
        catch (Exception e)
        {
            // A failure returns message text, which the multi-line wrapper inserts as that line's
            // content.
            return e.Message;
        };
        // Removes the '\0' slots left by the four-code ligature, the only ligature this method
        // forms.
        return new string(charArr).Replace("\0", "");  // drop the slots that a ligature left empty
    }
    /// <summary>
    /// Convert String with arabic character to DisplayType for GUi
    /// </summary>
    public static string RenderStrForTextMeshMultiLine(string str, NumberMode numberMode)
    {
        // Renders each line separately, so joining and reordering never cross a line break. Output
        // lines are joined with Environment.NewLine whatever separator the input used.
        StringBuilder finalStr = new StringBuilder();
        StringBuilder line = new StringBuilder();
        // '\r' is dropped wherever it appears, not only before '\n'. Example: "ab\r\ncd" splits
        // into the lines "ab" and "cd".
        for (int i = 0; i < str.Length; i++)
            if (str[i] == '\n')
            {
                finalStr.AppendLine(PersianRenderer.RenderStrForTextMesh(line.ToString(), numberMode));
                // Clears the buffer so it can be reused for the next line.
                line.Remove(0, line.Length);
            }
            else
                if (str[i] != '\r')
                    line.Append(str[i]);
        // The text after the last '\n' is always rendered, even when empty. Input ending in '\n'
        // therefore yields an empty last line, and the output ends with a newline.
        finalStr.AppendLine(PersianRenderer.RenderStrForTextMesh(line.ToString(), numberMode));
        // Removes only the newline added by the last AppendLine. For empty input one empty line is
        // rendered and the result is "".
        finalStr.Remove(finalStr.Length - Environment.NewLine.Length, Environment.NewLine.Length);
        return finalStr.ToString();
    }

    public static string RenderStr(string str, NumberMode numberMode)
    {
        // Same splitting as the TextMesh wrapper, but each line goes through RenderStrSingleLine,
        // so lam-alef ligatures are formed.
        StringBuilder finalStr = new StringBuilder();
        StringBuilder line = new StringBuilder();
        for (int i = 0; i < str.Length; i++)
            if (str[i] == '\n')
            {
                // An exception while rendering a line puts its message text in place of that line.
                finalStr.AppendLine(PersianRenderer.RenderStrSingleLine(line.ToString(), numberMode));
                line.Remove(0, line.Length);
            }
            else
                if (str[i] != '\r')
                    line.Append(str[i]);
        finalStr.AppendLine(PersianRenderer.RenderStrSingleLine(line.ToString(), numberMode));
        finalStr.Remove(finalStr.Length - Environment.NewLine.Length, Environment.NewLine.Length);
        return finalStr.ToString();
    }
    public static string RenderStr(string str)
    {
        // Uses the overload without numberMode, so digits are always converted by adding 1584.
        StringBuilder finalStr = new StringBuilder();
        StringBuilder line = new StringBuilder();
        for (int i = 0; i < str.Length; i++)
            if (str[i] == '\n')
            {
                // Each line is rendered on its own, with no shared state between lines apart from
                // the static tables.
                finalStr.AppendLine(PersianRenderer.RenderStrSingleLine(line.ToString()));
                line.Remove(0, line.Length);
            }
            else
                if (str[i] != '\r')
                    line.Append(str[i]);
        finalStr.AppendLine(PersianRenderer.RenderStrSingleLine(line.ToString()));
        // Same trailing-newline removal as the other wrappers; empty input returns "".
        finalStr.Remove(finalStr.Length - Environment.NewLine.Length, Environment.NewLine.Length);
        return finalStr.ToString();
    }
    #endregion
}
