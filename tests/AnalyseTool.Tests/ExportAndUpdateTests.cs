/*
 * Checks two behaviours: the preview text the export view model builds for each format, and the
 * zip extraction used by the update. The export tests fill DataGridExportPopUpViewModel in one of
 * two ways. Either GenerateData gets rows and column selectors, or ColumnNames and Values are set
 * directly. They then choose SelectedFormat and read PreviewText or the GridView table. The
 * extraction tests build a small archive in a fresh temp folder with MakeZip and run
 * ZipExtractor.ExtractWithProgressAsync into an out subfolder. They then check the written files,
 * the progress reports, cancellation and the refusal of bad input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AnalyseTool.PopUps;
using AnalyseTool.Workers;
using Xunit;

namespace AnalyseTool.Tests;

/// <summary>
/// The export pop-up's texts (DataGridExportPopUpViewModel previews) and the update's zip extraction (ZipExtractor).
/// </summary>
public class ExportAndUpdateTests
{
    /// <summary>
    /// Two text columns: one value with an underscore to show escaping, and room for an empty cell.
    /// </summary>
    private record Row(string Name, string Code);

    /// <summary>
    /// The second row's Code is empty, so each expected text shows how that format writes an empty
    /// cell. CSV and Markdown write nothing, XML writes NULL and JSON writes an empty string. Only
    /// Markdown escapes the underscore in a_b.
    /// </summary>
    [Theory]
    [InlineData("CSV", true, "Name;Code\na_b;1\nc;\n")]
    [InlineData("CSV", false, "a_b;1\nc;\n")]
    [InlineData("Markdown", false, "|Name|Code|\n|--|--|\n|a\\_b|1|\n|c||\n")]
    [InlineData("XML", false, "<data>\n  <row>\n    <Name>a_b</Name>\n    <Code>1</Code>\n  </row>\n  <row>\n    <Name>c</Name>\n    <Code>NULL</Code>\n  </row>\n</data>")]
    [InlineData("JSON", false, "[\n  {\n    \"Name\": \"a_b\",\n    \"Code\": \"1\"\n  },\n  {\n    \"Name\": \"c\",\n    \"Code\": \"\"\n  }\n]")]
    public void EachFormatWritesTheRowsWithTheEmptyCell(string format, bool columnNames, string expected)
    {
        List<Row> rows = [new("a_b", "1"), new("c", "")];
        var vm = new DataGridExportPopUpViewModel();
        vm.GenerateData(rows, ColumnOptions.For(rows).Set("Name", x => x.Name).Set("Code", x => x.Code));
        vm.SplitChar = ";";
        // With columnNames false the CSV text has no Name;Code line, and the other formats show no
        // difference in these cases.
        vm.ColumnNameChecked = columnNames;

        vm.SelectedFormat = format;

        // Line endings are normalised so the expected strings hold whatever newline the preview
        // uses.
        Assert.Equal(expected, vm.PreviewText.ReplaceLineEndings("\n"));
    }

    [Fact]
    public void ExcelPreviewIsATableWithUniqueHeaders()
    {
        List<Row> rows = [new("x", "")];
        var vm = new DataGridExportPopUpViewModel();
        // Two headers that differ only in case, Code and code, to check how duplicate names are
        // handled.
        vm.GenerateData(rows, ColumnOptions.For(rows).Set("Code", x => x.Name).Set("code", x => x.Code));

        vm.SelectedFormat = "Excel";

        // Excel has no text preview: its data is read from GridView instead.
        Assert.Equal("", vm.PreviewText);
        // The second header becomes code_2, so names that differ only by case count as duplicates
        // in the grid table.
        Assert.Equal(["Code", "code_2"], vm.GridView.Table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
        // The empty cell stays an empty string in the Excel grid, unlike the NULL that XML writes.
        Assert.Equal(new object[] { "x", "" }, vm.GridView[0].Row.ItemArray);
    }

    [Fact]
    public void WipHistoryHeaderlessColumnsExportUnderTheCodesNames()
    {
        // WipHistoryPopUp.xaml's columns as the view model's grid constructor lists them ($"{column.Header}",
        // one cell per column); the constructor itself needs WPF's DataGrid, which does not run here.
        string[] headers = ["", "", "T_TYPE", "SRC_JOB", "SRC_PRC_ID", "SRC_PRC_STEP", "SRC_PRC_STEP_DESC", "DST_JOB", "DST_PRC_ID", "DST_PRC_STEP",
            "DST_PRC_STEP_DESC", "UID_IN", "UID_IN_TYPE", "UID_OUT", "UID_OUT_TYPE", "QTY", "QTY_LOSS", "QTY_FAIL", "OPERATOR", "COMMENT", "CREATED"];
        // The first two headers are blank, so the expected names below come from the export itself
        // and not from the grid.
        var vm = new DataGridExportPopUpViewModel
        {
            ColumnNames = headers.Select(h => new ExportColumnOption(h)).ToList(),
            Values = [["", "", "move", "J1", "P1", "10", "Solder", "J1", "P1", "20", "Test", "U1", "SN", "U1", "SN", "1", "0", "0", "op", "", "2024-01-02 03:04:05"]],
        };

        vm.SelectedFormat = "Excel";
        // Blank headers become Column and Column_2 in the Excel table, following the same suffix
        // rule as duplicate names.
        Assert.Equal(["Column", "Column_2", "T_TYPE", "SRC_JOB"], vm.GridView.Table.Columns.Cast<System.Data.DataColumn>().Take(4).Select(c => c.ColumnName));
        Assert.Equal("move", vm.GridView[0]["T_TYPE"]);

        vm.SelectedFormat = "XML";
        var row = System.Xml.Linq.XElement.Parse(vm.PreviewText).Element("row");
        // XML names blank columns by position instead, COL_0 and COL_1, while named columns keep
        // their header as the element name.
        Assert.Equal(["COL_0", "COL_1", "T_TYPE"], row.Elements().Take(3).Select(e => e.Name.LocalName));
        Assert.Equal("2024-01-02 03:04:05", row.Element("CREATED").Value);
    }

    /// <summary>
    /// Writes each (name, text) pair as one entry of update.zip in dir. Each writer is disposed
    /// before the next CreateEntry, because an archive in create mode allows one open entry at a
    /// time. The archive itself is disposed when the method returns, before the caller opens the
    /// file.
    /// </summary>
    private static string MakeZip(string dir, params (string Name, string Text)[] entries)
    {
        var zip = Path.Combine(dir, "update.zip");
        using var za = ZipFile.Open(zip, ZipArchiveMode.Create);
        foreach (var (name, text) in entries)
        {
            using var w = new StreamWriter(za.CreateEntry(name).Open());
            w.Write(text);
        }
        return zip;
    }

    /// <summary>
    /// A new folder under the temp path per call, named with a GUID, so tests never share files.
    /// </summary>
    private static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zx-" + Guid.NewGuid().ToString("N"))).FullName;

    [Fact]
    public async Task ExtractsEveryFileAndReportsBytesUpToTheTotal()
    {
        var dir = TempDir();
        // 20000 plus 3 bytes gives the total of 20003 checked below. The nested name lib/a.dll
        // checks that subfolders are created.
        var zip = MakeZip(dir, ("Updater.exe", new string('u', 20000)), ("lib/a.dll", "abc"));
        var reports = new List<(long Cur, long Total, string Entry)>();

        await ZipExtractor.ExtractWithProgressAsync(zip, Path.Combine(dir, "out"), CancellationToken.None, (c, t, e) => reports.Add((c, t, e)));

        Assert.Equal(new string('u', 20000), File.ReadAllText(Path.Combine(dir, "out", "Updater.exe")));
        Assert.Equal("abc", File.ReadAllText(Path.Combine(dir, "out", "lib", "a.dll")));
        Assert.True(reports.Count >= 3);   // 8 KB chunks: the big file reports more than once
        // The last report carries the full byte count both as current and as total, with the name
        // of the last entry written.
        Assert.Equal((20003L, 20003L, "lib/a.dll"), reports[^1]);
        // The byte counter never goes down across reports.
        Assert.Equal(reports.Select(r => r.Cur).OrderBy(x => x), reports.Select(r => r.Cur));
    }

    [Fact]
    public async Task CancelStopsBeforeTheNextEntry()
    {
        var dir = TempDir();
        var zip = MakeZip(dir, ("first.txt", "1"), ("second.txt", "2"));
        using var cts = new CancellationTokenSource();

        // The callback cancels on the first progress report. By then the first entry has been
        // written but the second has not started.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            ZipExtractor.ExtractWithProgressAsync(zip, Path.Combine(dir, "out"), cts.Token, (_, _, _) => cts.Cancel()));

        Assert.True(File.Exists(Path.Combine(dir, "out", "first.txt")));
        Assert.False(File.Exists(Path.Combine(dir, "out", "second.txt")));
    }

    [Fact]
    public async Task EntryOutsideTheTargetAndMissingZipAreRefused()
    {
        var dir = TempDir();
        // The entry name climbs out of the target folder. Extraction must throw IOException and
        // leave no file one level above out.
        var zip = MakeZip(dir, ("../evil.txt", "x"));

        await Assert.ThrowsAsync<IOException>(() => ZipExtractor.ExtractWithProgressAsync(zip, Path.Combine(dir, "out"), CancellationToken.None, null));
        Assert.False(File.Exists(Path.Combine(dir, "evil.txt")));
        // A zip path that does not exist gives FileNotFoundException. A null progress callback is
        // accepted in both calls.
        await Assert.ThrowsAsync<FileNotFoundException>(() => ZipExtractor.ExtractWithProgressAsync(Path.Combine(dir, "none.zip"), dir, CancellationToken.None, null));
    }
}
