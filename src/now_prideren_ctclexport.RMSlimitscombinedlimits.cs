/*
 * Exports the results of one board to a comma-separated text file and returns the same rows as a
 * DataTable, or null on any failure with the reason left in gcErrormessage. Control runs in a
 * fixed order: check that the connection is open and that a 64-bit system runs a 64-bit process,
 * make the output folder, build the file name, run the main Oracle query with the firm number
 * bound, then write an optional header line and one line per row. The last step records the
 * finished file through setUserImportFilesstat. loLdcommon is the shared state: it supplies the
 * connection, user id and firm number, holds the data adapter, and receives the status message.
 */
using System;
using System.IO;
using System.Data;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;


namespace zalvolin
{
    public partial class now_prideren_ctclexport : BLL.BllDisposable
    {
        /// <summary>
        /// tlPriderenfile picks the file name prefix, the crop translation set, the header line and
        /// the logged file type. tnUserdefined8 is the board whose results are exported, and
        /// tnAngleselection (1 or 2) picks the line layout. tcProductfile gets the written path
        /// only on success and null on every failure.
        /// </summary>
        public DataTable RMSlimitscombinedlimits(
              string tcFilepath,
              Ldcommon.ldclasslibrary loLdcommon,
              out string tcProductfile,
              String tcVersionnumber,
              bool tlPriderenfile,
              int tnTimeselection,
              DateTime tdStartdate,
              DateTime tdEnddate,
              int tnBranchcode,
              int tnUserdefined8,
              int tnAngleselection)
        {

            // Declared outside the try so that the catch block can close a file left half written.
            StreamWriter loPriderenfile = null;

            // Kept outside the try so that both error logs can include the query text; it stays
            // empty until the main query is built.
            String lcSqlcmd = string.Empty;
            string lcPriderenfile;

            try
            {
                //Check if connection to labware is good
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Error in making connection to Labware. Please check connection settings and try again";
                    tcProductfile = null;
                    return null;
                }

                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "In order to use Data Uploads and Data Downloads windows the application must be set built to \"Any CPU\".  Check with IT support to do this.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcProductfile = null;
                        return null;
                    }
                }

                String lcFilepath;
                // With a blank path the system temp folder is used, and its path already ends with
                // a separator.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = Path.GetTempPath();
                }
                else
                {
                    // Trailing separators are stripped and exactly one is added back, so on
                    // Windows both "C:\exports" and "C:\exports\\" become "C:\exports\".
                    lcFilepath = tcFilepath.Trim().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                }

                if (!System.IO.Directory.Exists(lcFilepath))
                {
                    try
                    {
                        // A folder that cannot be created ends the export here, before any query
                        // runs; lcSqlcmd is still empty, so the log gets no SQL.
                        System.IO.Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception oErr)
                    {
                        loLdcommon.gcErrormessage = "Error in trying to create the upload/download directory: " + lcFilepath + " -- Please check the directory";
                        loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, oErr.StackTrace, loLdcommon.gcErrormessage, "", @".", lcSqlcmd);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcProductfile = null;
                        return null;
                    }
                }

                DataTable RMSlimitscombinedlimits;
                if (tlPriderenfile == true)
                {
                    // The file name is joined directly to the folder, which ends with a separator
                    // (added above to a given tcFilepath; Path.GetTempPath has one). Example name:
                    // RMSLimitCombinedLimitsV1.JDOE.2024-03-05.141502.csv. The seconds in the
                    // stamp keep repeated runs by the same user from overwriting each other unless
                    // two start in the same second.
                    lcPriderenfile = lcFilepath + @"RMSLimitCombinedLimitsV1." + loLdcommon.gcUserid.Trim() + @"." + DateTime.Now.ToString(@"yyyy-MM-dd.HHmmss") + @".csv";
                }
                else
                {
                    // Same timestamp rule as the other name, but with the priderenLimits prefix.
                    lcPriderenfile = lcFilepath + @"priderenLimits." + loLdcommon.gcUserid.Trim() + @"." + DateTime.Now.ToString(@"yyyy-MM-dd.HHmmss") + @".csv";
                }
                RMSlimitscombinedlimits = new DataTable();
                // Outer level of the main query. It reshapes the rows of the inner selects, then
                // groups them so that each distinct combination appears once, with enddate as the
                // latest received date in YYYYMMDD form.
                lcSqlcmd += "SELECT sampid, customer, programsp, packagecode, companycode, productcode, outputoption, ";
                lcSqlcmd += "        TO_CHAR(MAX(enddate),'YYYYMMDD') AS enddate, ";
                // rl_assayvtl and rl_assayvtl_uom both carry protocatego when it is STATE or FED,
                // and are null for any other category.
                lcSqlcmd += "       DECODE(protocatego, 'STATE', rl_assayvtl, 'FED' , rl_assayvtl, NULL) AS rl_assayvtl, ";
                lcSqlcmd += "       DECODE(protocatego, 'STATE', rl_assayvtl, 'FED' , rl_assayvtl, NULL) AS rl_assayvtl_uom, ";
                lcSqlcmd += "       DECODE(rl_grower, null, '', rl_grower) AS rl_grower, ";
                lcSqlcmd += "       DECODE(rl_commonname, null, '', rl_commonname) AS rl_commonname, ";
                lcSqlcmd += "       DECODE(rl_prod_lot, null, '', rl_prod_lot) AS rl_prod_lot, ";
                lcSqlcmd += "       DECODE(rl_strain, null, '', rl_strain) AS rl_strain, ";
                // RLNS keeps only rows whose board equals tnUserdefined8, so the text 'Active
                // Ingredients' replaces the batch exactly when protocatego is one of the four
                // listed categories.
                lcSqlcmd += "       (CASE WHEN rl_assayid = " + tnUserdefined8.ToString() + " AND (protocatego = 'FDAC:COSM' OR protocatego = 'STATE' OR protocatego = 'CC:THC' OR protocatego = 'HEMP') ";
                lcSqlcmd += "             THEN 'Active Ingredients' ";
                lcSqlcmd += "             ELSE DECODE(rl_batch, null, '', rl_batch) ";
                lcSqlcmd += "             END) AS rl_batch, ";
                lcSqlcmd += "       DECODE(rl_matrixg, null, '', rl_matrixg) AS rl_matrixg, RL_PRINTSPLST ";
                // customer and programsp are constants, so every exported row has 'R&M' and 'R&M
                // Lookup' in those columns.
                lcSqlcmd += "  FROM (SELECT RLNS.rl_sampid AS sampid, 'R&M' AS customer, 'R&M Lookup' AS programsp, protocatego AS packagecode, ";
                lcSqlcmd += "               customer.entity_name AS companycode, customer.entity_code AS productcode, '' AS outputoption, ";
                lcSqlcmd += "               CAST(rl_recddt AS DATE) AS enddate, ";
                lcSqlcmd += "               protocatego AS rl_assayvtl, protocatego, rl_assayid, ";
                // The grower is swapped for its translation for this firm (GROWER/THC, no file
                // name), and falls back to input_data or the raw grower when no translation
                // exists. As a scalar subquery, each lookup must match at most one row, or Oracle
                // raises an error.
                lcSqlcmd += "               NVL((SELECT CASE WHEN translationdata IS NULL OR translationdata = '' THEN input_data ";
                lcSqlcmd += "                   ELSE translationdata END AS translationdata ";
                lcSqlcmd += "                  FROM nowservices.now_translationdata ";
                lcSqlcmd += "                 WHERE entityid = :firmnumber ";
                lcSqlcmd += "                   AND thefilename IS NULL ";
                lcSqlcmd += "                   AND tablecode = 'GROWER' ";
                lcSqlcmd += "                   AND tabletype = 'THC' ";
                lcSqlcmd += "                   AND input_data = RLNS.rl_grower), RLNS.rl_grower) AS rl_grower, ";
                lcSqlcmd += "               CAST(NVL((SELECT CASE WHEN translationdata IS NULL OR translationdata = ''  THEN input_data ";
                lcSqlcmd += "                       ELSE translationdata END AS translationdata ";
                lcSqlcmd += "                  FROM nowservices.now_translationdata ";
                lcSqlcmd += "                 WHERE entityid = :firmnumber ";
                // The crop translation set depends on the export kind: rows tagged
                // 'RMSLimitCombinedLimits' for the tlPriderenfile export, and untagged rows
                // otherwise.
                if (tlPriderenfile == true)
                {
                    lcSqlcmd += "                   AND thefilename = 'RMSLimitCombinedLimits' ";
                }
                else
                {
                    lcSqlcmd += "                   AND thefilename IS NULL ";
                }
                lcSqlcmd += "                   AND tablecode = 'CROP' ";
                lcSqlcmd += "                   AND tabletype = 'THC' ";
                // The crop result is cast to VARCHAR(50) so the column has a fixed declared size.
                lcSqlcmd += "                   AND input_data = RLNS.rl_commonname), RLNS.rl_commonname) AS VARCHAR(50)) AS rl_commonname, ";
                lcSqlcmd += "               RLNS.rl_lotnbr AS rl_prod_lot, RLNS.rl_strain AS rl_strain, rl_batch, ";
                // rl_matrixg is rebuilt as display text. A hold/matrix/notes part is added only
                // when rl_medhold is set, then a class-description part. Example: medhold 'T',
                // matrix 'Leaf', no notes, class 'Flower' gives 'Hold Status- Official Sample -
                // Matrix- Leaf. Flower'.
                lcSqlcmd += "               DECODE(rl_medhold, NULL, '', 'Hold Status- ' || DECODE(rl_medhold, 'T', 'Official Sample', 'OF', 'Official Sample', ''";
                lcSqlcmd += "               ) || ";
                lcSqlcmd += "               DECODE(rl_matrixg, NULL, '', DECODE(rl_medhold, NULL, ' Matrix- ' || rl_matrixg, ' - Matrix- ' || rl_matrixg))";
                lcSqlcmd += "               || ";
                lcSqlcmd += "               DECODE(rl_printsplst, NULL, '', DECODE(rl_matrixg, NULL, '', DECODE(rl_medhold,NULL,' Notes- ' || rl_printsplst,' - Notes- ' || rl_printsplst)))";
                lcSqlcmd += "               ) || ";
                // The separator before the class description depends on the other fields. It is '.
                // ' for hold T or OF; otherwise ' Matrix- ' when there is no matrix and ' -
                // Matrix- ' when there is one, followed by notes text only if a matrix exists.
                lcSqlcmd += "               DECODE(cclassdsc, NULL, '', DECODE(rl_medhold,'T', '. ' || cclassdsc,'OF', '. ' || cclassdsc, DECODE(rl_matrixg,NULL, ' Matrix- ' || cclassdsc, DECODE(rl_printsplst,NULL,' - Matrix- ' || cclassdsc, ' - Matrix- ' || cclassdsc)) ";
                lcSqlcmd += "               ||";
                lcSqlcmd += "               DECODE(rl_printsplst, NULL, '', DECODE(rl_matrixg, NULL, '', DECODE(rl_medhold,NULL,' Notes- ' || rl_printsplst,' - Notes- ' || rl_printsplst)))";
                lcSqlcmd += "               )) rl_matrixg, ";
                lcSqlcmd += "               RL_PRINTSPLST ";
                // RLNS is the base row set, one row per result joined to its class description,
                // matrix strain, check-step-0 board, sample and customer extension.
                lcSqlcmd += "         FROM (SELECT ra.rl_sampid, ra.rl_lotnbr, ra.rl_batch, (CASE WHEN custcode1 IS NULL THEN '' ELSE custcode1 END) AS rl_grower, ra.rl_commodity, ra.rl_commonname, ra.rl_subcontract AS rl_medhold, ";
                lcSqlcmd += "                      ra.rl_strain, rlma.rl_strainuserarea AS rl_matrixg, ra.rl_printsplst, ra.rl_enduserrec, ra.rl_custid, ra.rl_program, ra.rl_userarea15, ";
                lcSqlcmd += "                      rboard.rl_validbrd AS rl_assayid, ra.rl_recddt, ra.rl_progorder ";
                lcSqlcmd += "                 FROM ckrmresults ra ";
                // DISTINCT collapses repeated class codes with the same description. A sample with
                // two different descriptions still yields two rows, and these stay apart after
                // grouping because their rl_matrixg text differs.
                lcSqlcmd += "                 LEFT JOIN (SELECT DISTINCT e.cclassdsc, c.rl_sampid ";
                lcSqlcmd += "                              FROM cksamples_all c ";
                lcSqlcmd += "                              LEFT JOIN cksampleclass_all d ON d.sampleid = c.rl_sampid ";
                lcSqlcmd += "                              LEFT JOIN ckclass_code_tables e ON d.classcode = e.cclasscode ";
                lcSqlcmd += "                             WHERE d.sampleid = c.rl_sampid) rlmx ON rlmx.rl_sampid = ra.rl_sampid ";
                lcSqlcmd += "                 LEFT JOIN ckrmmatrixstrain_all rlma on rlma.sampleid = ra.rl_sampid ";
                // Only matrix-strain entries under class code 7480 supply rl_matrixg; others are
                // ignored.
                lcSqlcmd += "                      AND rlma.classcode = 7480 ";
                lcSqlcmd += "                 LEFT JOIN ckrmboard rboard ON ra.rl_sampid = rboard.rl_sampid AND rboard.rl_chkstep = 0 ";
                lcSqlcmd += "                 LEFT JOIN cksamples_all cs on cs.rl_sampid = ra.rl_sampid ";
                lcSqlcmd += "                 LEFT JOIN cksample_custid_extension_all ccea ON ccea.rl_sampid = ra.rl_sampid AND ccea.entity_type = 'CUSTID' ";
                // Filtering on rboard in the WHERE clause drops results with no check-step-0 board
                // row, so this left join behaves like an inner join. Samples with status 'RE' and
                // program 'DEV' are also removed.
                lcSqlcmd += "                WHERE rboard.rl_validbrd = " + tnUserdefined8.ToString() + " ";
                lcSqlcmd += "                  AND cs.rl_sampstat <> 'RE' ";
                lcSqlcmd += "                  AND ra.rl_program <> 'DEV') RLNS ";
                // The later code.progcode IS NOT NULL test keeps only boards listed as BOARD class
                // codes for program ACI.
                lcSqlcmd += "        LEFT OUTER JOIN ckarprlimcls code ON code.cclasstype = 'BOARD' AND code.progcode = 'ACI' AND code.cclasscode = RLNS.rl_assayid ";
                lcSqlcmd += "        LEFT JOIN (SELECT client_code AS entity_code, client_entity_name AS entity_name, client_nbr AS entity_number, ";
                lcSqlcmd += "                          client_entity_type AS entity_type ";
                // Only the customer entry of type OWNER supplies companycode and productcode; with
                // no such entry both are null.
                lcSqlcmd += "                     FROM ckclients) customer ON rlns.rl_custid = customer.entity_number AND customer.entity_type = 'OWNER' ";
                lcSqlcmd += "        LEFT JOIN ckentitylocations programloc ON programloc.kentity = RLNS.rl_custid AND programloc.elocationid = 'PROGRAM' ";
                lcSqlcmd += "        LEFT JOIN ckclients program ON program.client_code = programloc.sentityid AND program.client_entity_type = 'PROG_' ";
                lcSqlcmd += "        LEFT JOIN ckclass_code_tables protoclass ON program.user_area53 = protoclass.cclasscode AND protoclass.cclasstype = 'PROTO' ";
                lcSqlcmd += "        LEFT JOIN ckclasses_all classtable ON classtable.cclass_code = RLNS.rl_userarea15 ";
                lcSqlcmd += "        WHERE code.progcode IS NOT NULL ";
                lcSqlcmd += "          AND protocatego IS NOT NULL ";
                // A row passes when either the program's protocol class or the sample's class is
                // active, and a missing status counts as active through NVL.
                lcSqlcmd += "          AND (NVL(protoclass.ckapsprotocolstatus, 'A') = 'A' OR NVL(classtable.ckapsprotocolstatus, 'A') = 'A') ";
                lcSqlcmd += "          AND LOWER(rl_program) <> 'dev' ";
                lcSqlcmd += "          AND RLNS.rl_sampid IS NOT NULL ) ";
                lcSqlcmd += " GROUP BY sampid, customer, programsp, packagecode, companycode, productcode, outputoption, rl_assayvtl, rl_grower, rl_commonname, rl_prod_lot, ";
                lcSqlcmd += "          rl_strain, rl_batch, rl_matrixg, RL_PRINTSPLST, protocatego, rl_assayid ";
                // ORDER BY 1 sorts the export by sample id.
                lcSqlcmd += " ORDER BY 1";

                OracleCommand loOraclecommand = new OracleCommand(lcSqlcmd, loLdcommon.gcConn);
                // Binding by name lets this one parameter fill both :firmnumber placeholders in
                // the query.
                loOraclecommand.BindByName = true;
                loOraclecommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                // The adapter is stored on loLdcommon, where the finally block disposes it.
                loLdcommon.moDataadapter = new OracleDataAdapter(loOraclecommand);
                // The count Fill returns is not used; the row count below comes from the table itself.
                loLdcommon.moDataadapter.Fill(RMSlimitscombinedlimits);

                DataTable loPriderencolumns;
                loPriderencolumns = new DataTable();
                lcSqlcmd = string.Empty;
                // Builds a fixed list of seventeen column names paired with an empty iosetname
                // column. It comes from constant rows over dual and reads no table data.
                lcSqlcmd = @"SELECT the_col, iosetname ""FOR Header Output"" FROM (SELECT 0 row_id, 'sampid' the_col, '01 No. Sample Identification' CLIENT_FIELD, 'TX_SAMPID' PRIDEREN_FIELD, '' iosetname FROM dual UNION ";
                lcSqlcmd += @"SELECT 1 row_id, 'customer' the_col, '02 No. Test Result Originator' CLIENT_FIELD, 'TX_CUSTOMER' PRIDEREN_FIELD, '' iosetname FROM dual UNION ";
                lcSqlcmd += @"SELECT 2 row_id, 'programsp' the_col, '03 No. Test Program Specification' CLIENT_FIELD, 'TX_PROGRAM_SPECIFICATION' PRIDEREN_FIELD, '' iosetname FROM dual UNION ";
                lcSqlcmd += @"SELECT 3 row_id, 'packageaccesscode' the_col, '04 No. Package Access Code' CLIENT_FIELD, 'TX_PACKAGE_ACCESS_CODE' PRIDEREN_FIELD, '' iosetname FROM dual UNION ";
                lcSqlcmd += @"SELECT 4 row_id, 'companycode' the_col, '05 No. Manufacturing Facility Code' CLIENT_FIELD, 'TX_MANUFACTURING_FACILITY_CODE' PRIDEREN_FIELD, '' iosetname FROM dual UNION ";
                lcSqlcmd += @"SELECT 5 row_id, 'productcode' the_col, '06 No. Product Code' CLIENT_FIELD, 'TX_PRODUCT_CODE' PRIDEREN_FIELD, '' iosetname FROM dual UNION ";
                lcSqlcmd += @"SELECT 6 row_id, 'outputoption' the_col, '07 x_Output Options' CLIENT_FIELD, 'TX_OUTPUT_OPTIONS' PRIDEREN_FIELD, '' iosetname FROM dual UNION ";
                lcSqlcmd += @"SELECT 7 row_id, 'enddate' the_col, '08 No. Date' CLIENT_FIELD, 'TX_DATE' PRIDEREN_FIELD, '' iosetname FROM dual UNION ";
                lcSqlcmd += @"SELECT 8 row_id, 'rl_assayvtl' the_col, '09 No. value' CLIENT_FIELD, 'TX_VALUE' PRIDEREN_FIELD, '' iosetname FROM dual UNION ";
                lcSqlcmd += @"SELECT 9 row_id, 'rl_assayvtl_uom' the_col, '10 No. value units of measure' CLIENT_FIELD, 'TX_VALUE_UOM' PRIDEREN_FIELD, '' iosetname FROM dual UNION ";
                lcSqlcmd += @"SELECT 10 row_id, 'rl_grower' the_col, '11 x_Grower' CLIENT_FIELD, 'TX_GROWER' PRIDEREN_FIELD, '' iosetname FROM dual UNION ";
                lcSqlcmd += @"SELECT 11 row_id, 'rl_commonname' the_col, '12 x_Cultivar' CLIENT_FIELD, 'TX_CULTIVAR' PRIDEREN_FIELD, '' iosetname FROM dual UNION ";
                lcSqlcmd += @"SELECT 12 row_id, 'rl_prod_lot' the_col, '13 x_product batch' CLIENT_FIELD, 'TX_BATCH' PRIDEREN_FIELD, '' iosetname FROM dual UNION ";
                lcSqlcmd += @"SELECT 13 row_id, 'rl_strain' the_col, '14 x_associated strain' CLIENT_FIELD, 'TX_STRAIN' PRIDEREN_FIELD, '' iosetname FROM dual UNION ";
                lcSqlcmd += @"SELECT 14 row_id, 'rl_batch' the_col, '15 x_Moisture Customer System (%)' CLIENT_FIELD, 'TX_MOISTURE_CUSTOMER_SYSTEM' PRIDEREN_FIELD, '' iosetname FROM dual UNION ";
                lcSqlcmd += @"SELECT 15 row_id, 'rl_matrixg' the_col, '16 x_Matrix - Collection' CLIENT_FIELD, 'TX_MATRIXCOLLECTION' PRIDEREN_FIELD, '' iosetname FROM dual UNION ";
                lcSqlcmd += @"SELECT 16 row_id, 'rl_printsplst' the_col, '17 x_Category' CLIENT_FIELD, 'TX_CATEGORY' PRIDEREN_FIELD, '' iosetname FROM dual)";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loPriderencolumns);


                // The file is created, or overwritten if that name already exists, before any line
                // is written.
                loPriderenfile = new StreamWriter(lcPriderenfile);

                if (tlPriderenfile == true)
                {
                    // A header line is written only for the tlPriderenfile export with layout 1 or
                    // 2; any other case writes rows straight away.
                    if (tnAngleselection == 1)
                    {
                        loPriderenfile.WriteLine("!%#FOR Header Output");
                    }
                    else if (tnAngleselection == 2)
                    {
                        loPriderenfile.WriteLine("!%#PACKAGE_ID");
                    }
                }


                long lnRecordstodo;
                long lnRecordscompleted;


                // lnRecordsompleted counts every row visited, including any row for which a layout
                // value other than 1 or 2 writes nothing.
                lnRecordstodo = RMSlimitscombinedlimits.Rows.Count;
                lnRecordscompleted = 0;
                for (int i = 0; i <= RMSlimitscombinedlimits.Rows.Count - 1; i++)
                {


                    if (tnAngleselection == 1) //Standard
                    {
                        // Example: sample 'S100' becomes 'S100,R&M,R&M Lookup| |,|'. No value is
                        // quoted, and programsp is the only value not trimmed.
                        loPriderenfile.WriteLine(Convert.ToString(RMSlimitscombinedlimits.Rows[i]["sampid"]).Trim() + "," + Convert.ToString(RMSlimitscombinedlimits.Rows[i]["customer"]).Trim() + "," + Convert.ToString(RMSlimitscombinedlimits.Rows[i]["programsp"]) + "| |,|");
                    }
                    else if (tnAngleselection == 2) //AC3  '.CTC.
                    {
                        // Example: sample 'S100' with category 'STATE' and product code 'A12'
                        // becomes 'S100,STATE,A12| |,|'.
                        loPriderenfile.WriteLine(Convert.ToString(RMSlimitscombinedlimits.Rows[i]["sampid"]).Trim() + "," + Convert.ToString(RMSlimitscombinedlimits.Rows[i]["packagecode"]).Trim() + "," + Convert.ToString(RMSlimitscombinedlimits.Rows[i]["productcode"]).Trim() + "| |,|");
                    }
                    lnRecordscompleted++;
                }


                // Closing flushes the buffered text, so the file length and write time read below
                // match what was written.
                if (loPriderenfile != null) { loPriderenfile.Close(); }

                tcProductfile = lcPriderenfile;

                String lcPriderenfileType;

                lcPriderenfileType = string.Empty;

                // For the tlPriderenfile export, the logged type is set only for layouts 1 and 2;
                // otherwise it stays as initialised.
                if (tlPriderenfile == true)
                {
                    if (tnAngleselection == 1)
                    {
                        lcPriderenfileType = @"PRIDEREN_Lab_Limit_File";
                    }
                    else if (tnAngleselection == 2)
                    {
                        lcPriderenfileType = @"PRIDEREN_Neighborhood_Info";
                    }
                }

                //'********************************
                //' SET USER DOWNLOAD FILES TABLES ***
                //'********************************


                if (tlPriderenfile == true)
                {
                    // The logged name is the file path with the version number appended after a
                    // dot. The two character-34 arguments pass a double quote, followed by the
                    // counts, the file size and the last write time.
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now,
                             lcPriderenfileType,
                             lcPriderenfile.Trim() + @"." + tcVersionnumber.Trim(),
                             Convert.ToString((char)(34)),
                             Convert.ToString((char)(34)),
                             0,
                             lnRecordstodo,
                             lnRecordscompleted,
                              new System.IO.FileInfo(lcPriderenfile).Length,
                              System.IO.File.GetLastWriteTime(lcPriderenfile),
                              0,
                              0
                             );
                }
                else
                {
                    // The other export is always logged under the type "PRIDEREN", whatever the
                    // layout.
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now,
                            "PRIDEREN",
                            lcPriderenfile.Trim() + @"." + tcVersionnumber.Trim(),
                            Convert.ToString((char)(34)),
                            Convert.ToString((char)(34)),
                            0,
                            lnRecordstodo,
                            lnRecordscompleted,
                             new System.IO.FileInfo(lcPriderenfile).Length,
                             System.IO.File.GetLastWriteTime(lcPriderenfile),
                             0,
                             0
                            );

                }

                // The success message reports the number of rows exported, for example "Completed
                // export of 42".
                loLdcommon.gcErrormessage = @"Completed export of " + RMSlimitscombinedlimits.Rows.Count.ToString();

                // The connection is closed on success; it is disposed in the finally block either
                // way.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                loPriderenfile?.Dispose();
                loPriderenfile = null;

                loPriderencolumns?.Dispose();
                loPriderencolumns = null;
                lcSqlcmd = null;

                // The caller gets the same table the lines were written from, so its rows match
                // the file.
                return RMSlimitscombinedlimits;
            }
            catch (Exception oErr)
            {

                int lnError = 0;

                // A line number is found only when the trace ends in ':line N'. The number taken
                // is from the first ':line' in the trace, which is the innermost frame with line
                // info, and it stays 0 when no frame has line info.
                if (Regex.IsMatch(oErr.StackTrace, @":line (\d+)$"))
                {
                    if (Regex.Match(oErr.StackTrace, @":line (\d+)$").Index > 0)
                    {
                        lnError = Convert.ToInt32(Regex.Match(oErr.StackTrace, @":line (\d+)").Groups[1].Value);
                    }
                }

                loLdcommon.gcErrormessage = "Error# " + oErr.Message + Environment.NewLine + "Clas.Objt.Procedure: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line#: " + lnError.ToString();

                // lcSqlcmd holds whichever query text was assigned last, so the log shows the main
                // query or the column query, depending on where the failure happened.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, oErr.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlcmd);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Closing the writer here keeps a half-written file from staying locked after a
                // failure.
                if (loPriderenfile != null) { loPriderenfile.Close(); }
                loPriderenfile?.Dispose();
                loPriderenfile = null;
                // The out parameter must be assigned on every return, so it is set to null before
                // returning the failure.
                tcProductfile = null;
                return null;
            }
            finally
            {
                // The finally block runs after every early return as well, when moDataadapter may
                // never have been set by this call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // The connection is disposed and cleared on every path, including the early
                // returns, so loLdcommon must be given a new connection before any later call.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
