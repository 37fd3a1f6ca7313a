/*
 * Tests the MTF haircut export, which writes an eligible-scrip file and a concentration file per
 * exchange from the session firm's own company list. F101 reads f101_companies, while F999, which
 * has no list, fails. The constructor seeds eligible S1 and left-out S2. Each test runs
 * Export.CompanyMtfHaircut for 2025-01-15 through Run, checking both files, the returned rows, the
 * session message and connection, and the statistics.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    public class CompanyMtfHaircutTest : JobTest
    {
        public CompanyMtfHaircutTest()
        {
            Sql("delete from f101_companies", "delete from companies", "delete from fno_companies",
                Scrip("S1", "Y", "Y", null, 10, 50, 0, "GRP1"), Scrip("S2", "N", "N", "N", 10, 50, 0, "GRP2"));
        }

        /// <summary>
        /// A null ESL flag becomes SQL null through Text rather than the text 'null'.
        /// </summary>
        private static string Scrip(string tcScrip, string tcShare, string tcCompanyesl, string tcSectoresl, int tnCvar, int tnConcentration, int tnDefault, string tcGroup) =>
            "insert into f101_companies (scrip_cd, mf_share_scrip_flg, company_esl_flg, sector_esl_flg, annualised_per_avg_cvar, mtf_concentration_mrgn_rate, " +
            $"mtfenabledefault, scrip_group_name) values ('{tcScrip}', '{tcShare}', {Text(tcCompanyesl)}, {Text(tcSectoresl)}, {tnCvar}, {tnConcentration}, {tnDefault}, '{tcGroup}')";

        /// <summary>
        /// Adds a default-enabled scrip to companies or fno_companies with a from date, a to date,
        /// an effective-to date and a flag, all dates in mm/dd/yyyy; by default the flag is 1 and
        /// the effective-to date 12/31/2025.
        /// </summary>
        private static string Default(string tcTable, string tcScrip, string tcFrom, string tcTo, string tcFnostk = "1", string tcEffto = "12/31/2025") =>
            $"insert into {tcTable} values ('{tcScrip}', -1, to_date('{tcFrom}', 'mm/dd/yyyy'), to_date('{tcTo}', 'mm/dd/yyyy'), to_date('{tcEffto}', 'mm/dd/yyyy'), '{tcFnostk}')";

        private static string Text(string tcValue) => tcValue == null ? "null" : "'" + tcValue + "'";

        /// <summary>
        /// A null folder falls back to Folder, and the report date is always 2025-01-15.
        /// </summary>
        private DataTable Run(ldclasslibrary loLdcommon, string tcExchange, bool tlPriderenfile, out string tcFile, out string tcSpecialfile, string tcFolder = null) =>
            Export.CompanyMtfHaircut(tcFolder ?? Folder, loLdcommon, tcExchange, out tcFile, "V1", tlPriderenfile, new DateTime(2025, 1, 15), out tcSpecialfile);

        private const string Header = "SCRIP_CD,EASIE_LIQ_PER,PROMO_MARGIN,CLIENT_MARGIN,MF_SHARE_SCRIP_FLG,BASE_MTF_CASH_MARGIN_RATE,BASE_MTF_FNO_MARGIN_RATE," +
            "ISIN_CODE,SCRIP_GROUP_NAME,DEL_QTY_PER,DELIVERABLE_VALUE,UPSIDE_CIRCUIT,DOWNSIDE_CIRCUIT,MTF_CONCENTRATION_MRGN_RATE,MTF_LC_PER,MTF_SCRIPWISE_LIMIT," +
            "MTF_POA_MRGN_RATE,IIN_AMT_THRESHOLD,ANNUALISED_PER_AVG_CVAR,MIN_CASH_MTF_LC_PER,CVAR_ESL_FLG,COMPANY_ESL_FLG,ASM_GSM_FLG,ISPROMOMTF,MTFENABLEDEFAULT," +
            "MAX_CASH_MTF_LC_PER,MAX_CASH_MTF_LC_AMT,MAX_FNO_MTF_LC_PER,ASM_STAGE,GSM_STAGE";

        [Fact]
        public void Nse_WritesEligibleAndConcentrationFiles_RecordsStatistics()
        {
            var loLdcommon = Session("F101");
            DataTable loRows = Run(loLdcommon, "NSE", true, out string lcFile, out string lcSpecialfile);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            Assert.StartsWith(Folder + "Omnecm.NSE_AB_", lcFile);
            Assert.StartsWith(Folder + "Omnefum.NSE_AB_", lcSpecialfile);
            // Only S1, with both flags Y, is eligible; the concentration file ends with its scrip
            // group GRP1 where the eligible file repeats the Y flag.
            Assert.Equal(new[] { Header, "Y,S1,Y" }, Lines(lcFile));
            Assert.Equal(new[] { Header, "Y,S1,GRP1" }, Lines(lcSpecialfile));
            DataRow loRow = Assert.Single(loRows.Rows.Cast<DataRow>());
            // Columns the seed leaves unset come back as decimal 0.
            Assert.Equal(0m, loRow["asm_gsm_flg"]);
            Assert.Equal(0m, loRow["MAX_CASH_MTF_LC_AMT"]);
            Assert.Equal("Total number of records exported :1", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            // Statistics are keyed by the file name plus \V1, and the delimiter recorded is a
            // backslash.
            AssertStatistics(lcFile + @"\V1", "EDPF_NSE", 1, 1, lcFile);
            Assert.Equal(@"\", Statistics(lcFile + @"\V1")["delimiter"]);
            Assert.Equal("ESPF_NSE", Statistics(lcSpecialfile + @"\V1")["filetype"]);
        }

        [Fact]
        public void FirmListRules_AndDefaultEnabledScripsInTheirPeriodAndLatestEffectiveDate()
        {
            // S3, S4 and S5 each differ from the left-out S2 (company ESL flag null and CVaR 30,
            // concentration 100, default 2), and all three are expected.
            Sql(Scrip("S3", "N", null, "N", 30, 50, 0, "GRP3"), Scrip("S4", "N", "N", "N", 10, 100, 0, "GRP4"), Scrip("S5", "N", "N", "N", 10, 50, 2, "GRP5"),
                Default("companies", "D1", "01/01/2025", "01/31/2025"), Default("companies", "D2", "02/01/2025", "02/28/2025"),
                Default("companies", "D3", "01/01/2025", "01/31/2025", "0"), Default("companies", "D4", "01/01/2025", "01/31/2025", tcEffto: "06/30/2025"),
                Default("companies", "S1", "01/01/2025", "01/31/2025"), Default("fno_companies", "F1", "01/10/2025", "01/20/2025"));
            Run(Session("F101"), "NSE", false, out string lcFile, out _);
            // Against 2025-01-15, D2's February period misses, D3 has flag 0 and D4 an
            // effective-to date before the others' 12/31/2025, so only D1 and F1 join. S1, listed
            // in both tables, appears once. The header is skipped and the lines sorted ordinally.
            Assert.Equal(new[] { ",D1,", ",F1,", "N,S3,N", "N,S4,N", "N,S5,N", "Y,S1,Y" }, Lines(lcFile).Skip(1).OrderBy(l => l, StringComparer.Ordinal));
            // Without the Prideren flag the eligible file type becomes ProductEligibleStocks_NSE
            // instead of EDPF_NSE.
            Assert.Equal("ProductEligibleStocks_NSE", Statistics(lcFile + @"\V1")["filetype"]);
        }

        [Fact]
        public void OtherExchange_LeavesOutScripCode_UnderItsOwnPrefixes()
        {
            // The folder is passed without its trailing separator, yet the names are expected
            // right after Folder, as in the NSE test.
            Run(Session("F101"), "BSE", false, out string lcFile, out string lcSpecialfile, Folder.TrimEnd(Path.DirectorySeparatorChar));
            Assert.StartsWith(Folder + "Omnefuo.BSE_AB_", lcFile);
            Assert.StartsWith(Folder + "Omnefub.BSE_AB_", lcSpecialfile);
            // For an exchange other than NSE the scrip code field is missing from both files.
            Assert.Equal(new[] { Header, "Y,Y" }, Lines(lcFile));
            Assert.Equal(new[] { Header, "Y,GRP1" }, Lines(lcSpecialfile));
            Assert.Equal("ProductEligibleStocksConc_BSE", Statistics(lcSpecialfile + @"\V1")["filetype"]);
        }

        [Fact]
        public void ClosedConnection_ReturnsNullWithMessage()
        {
            var loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, "NSE", true, out string lcFile, out string lcSpecialfile));
            Assert.Null(lcFile);
            Assert.Null(lcSpecialfile);
            Assert.Equal("now_prideren_ctclexport.CompanyMtfHaircut : Connection failed ..", loLdcommon.gcErrormessage);
            // Here a closed connection also leaves gcConn null.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void FirmWithoutItsOwnList_ReturnsNullWithMessage_AndWritesNoFile()
        {
            var loLdcommon = Session("F999");
            Assert.Null(Run(loLdcommon, "NSE", true, out string lcFile, out string lcSpecialfile));
            Assert.Null(lcFile);
            Assert.Null(lcSpecialfile);
            Assert.StartsWith("now_prideren_ctclexport.CompanyMtfHaircut: ", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            // No list for firm F999 means neither file is created.
            Assert.Empty(Directory.GetFiles(Folder));
        }
    }
}
