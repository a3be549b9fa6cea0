/*
 * Checks PersianRenderer by comparing its output with exact expected strings, first for each
 * public call and then for the shaping rules. Each test feeds Persian text, sometimes mixed with
 * Latin letters or digits, and asserts the presentation-form characters in visual order. Any
 * change to shaping, ligatures, digits or ordering therefore shows up as a string mismatch. The
 * tests share no state.
 */
using System;
using Xunit;

/// <summary>
/// The public calls of PersianRenderer, then the rules they rest on.
/// Rendered strings are presentation forms in visual order; a ligature's output is one character.
/// </summary>
public class PersianRendererTests
{
    #region Calls
    [Fact]
    public void RenderSingleLineShapesLigatesAndReverses()
    {
        // سلام : final meem, final lam-alef, initial seen
        Assert.Equal("\uFEE1\uFEFC\uFEB3", PersianRenderer.RenderStrSingleLine("سلام"));
    }

    /// <summary>
    /// The number keeps its left-to-right order in every mode and only the digit set changes.
    /// Calling without a mode gives the same output as PersianMode1.
    /// </summary>
    [Fact]
    public void NumberModesChangeDigitsAndKeepNumberLeftToRight()
    {
        const string str = "عدد 123 است";
        Assert.Equal("\uFE96\uFEB3\uFE8D 123 \uFEA9\uFEAA\uFECB", PersianRenderer.RenderStrSingleLine(str, PersianRenderer.NumberMode.English));
        Assert.Equal("\uFE96\uFEB3\uFE8D \u0661\u0662\u0663 \uFEA9\uFEAA\uFECB", PersianRenderer.RenderStrSingleLine(str, PersianRenderer.NumberMode.PersianMode1));
        Assert.Equal("\uFE96\uFEB3\uFE8D \u06F1\u06F2\u06F3 \uFEA9\uFEAA\uFECB", PersianRenderer.RenderStrSingleLine(str, PersianRenderer.NumberMode.PersianMode2));
        Assert.Equal(PersianRenderer.RenderStrSingleLine(str, PersianRenderer.NumberMode.PersianMode1), PersianRenderer.RenderStrSingleLine(str));
    }

    [Fact]
    public void RenderPortionMapsOutputToSourceIndex()
    {
        const string str = "بابا سلام hello";
        int[] replacementMap;
        // Renders only indices 5 to 14, which is "سلام hello". The map gives each output
        // character's source index: the Latin run maps to 9 through 14, meem to 8, the lam-alef
        // ligature to 6 (its lam) and seen to 5.
        string rendered = PersianRenderer.RenderStrSingleLine(str, PersianRenderer.NumberMode.English, 5, 10, out replacementMap);
        Assert.Equal(" hello\uFEE1\uFEFC\uFEB3", rendered);
        Assert.Equal(new[] { 9, 10, 11, 12, 13, 14, 8, 6, 5 }, replacementMap);
        Assert.Equal(rendered, PersianRenderer.RenderStrSingleLine(str, PersianRenderer.NumberMode.English, 5, 10));
    }

    [Fact]
    public void RenderStrRendersEachLine()
    {
        // CRLF and LF both split lines, and the rendered lines are rejoined with
        // Environment.NewLine.
        Assert.Equal("\uFE8E\uFE91\uFE8E\uFE91" + Environment.NewLine + "\u0661\u0662", PersianRenderer.RenderStr("بابا\r\n12"));
        Assert.Equal("\uFE8E\uFE91\uFE8E\uFE91" + Environment.NewLine + "\u06F1\u06F2", PersianRenderer.RenderStr("بابا\n12", PersianRenderer.NumberMode.PersianMode2));
    }

    [Fact]
    public void RenderForTextMeshKeepsLamAndAlefApart()
    {
        // Here lam and alef stay two separate characters, unlike in RenderStrSingleLine, but the
        // rial sign is still formed.
        Assert.Equal("\uFEE1\uFE8E\uFEE0\uFEB3", PersianRenderer.RenderStrForTextMesh("سلام", PersianRenderer.NumberMode.English));
        Assert.Equal("\uFDFC \uFEE9\uFEA9", PersianRenderer.RenderStrForTextMesh("ده ريال", PersianRenderer.NumberMode.English));
        Assert.Equal("\uFEE1\uFE8E\uFEE0\uFEB3" + Environment.NewLine + "\u06F1\u06F2", PersianRenderer.RenderStrForTextMeshMultiLine("سلام\r\n12", PersianRenderer.NumberMode.PersianMode2));
    }
    #endregion

    #region Rules
    [Fact]
    public void RialSignOnlyAtWordEnd()
    {
        Assert.Equal("\uFDFC \uFEE9\uFEA9", PersianRenderer.RenderStrSingleLine("ده ريال"));
        // When another letter follows, the same letters are shaped one by one instead of becoming
        // the rial sign.
        Assert.Equal("\uFBFD\uFEDF\uFE8E\uFEF3\uFEAD", PersianRenderer.RenderStrSingleLine("ريالی"));
    }

    [Fact]
    public void PairedSignsKeepLeftToRightRunReadable()
    {
        Assert.Equal("\uFE8E\uFBFF\uFEE7\uFEA9 (test) \uFEE1\uFEFC\uFEB3", PersianRenderer.RenderStrSingleLine("سلام (test) دنیا"));
    }

    [Fact]
    public void ShapelessMarkDoesNotBreakJoining()
    {
        // The mark stays between the two behs in the output, and the behs still take their joined
        // forms.
        Assert.Equal("\uFE90\u064E\uFE91", PersianRenderer.RenderStrSingleLine("بَب"));
    }

    [Fact]
    public void TableEntriesShapeAndPair()
    {
        Assert.Equal("\uFB83\uFE91", PersianRenderer.RenderStrSingleLine("بڍ"));
        Assert.Equal("\uFE90\uFB65\uFE91", PersianRenderer.RenderStrSingleLine("بٿب"));
        Assert.Equal("\uFE8E\uFBFF\uFEE7\uFEA9 \u276Atest\u276B \uFEE1\uFEFC\uFEB3", PersianRenderer.RenderStrSingleLine("سلام ❪test❫ دنیا"));
    }

    [Fact]
    public void PortionPastEndReturnsExceptionMessage()
    {
        // A start of 2 with a length of 5 runs past the end of the four-character string. The call
        // returns the exception's message as its result instead of throwing.
        Assert.Equal(new IndexOutOfRangeException().Message, PersianRenderer.RenderStrSingleLine("سلام", PersianRenderer.NumberMode.English, 2, 5));
    }
    #endregion
}
