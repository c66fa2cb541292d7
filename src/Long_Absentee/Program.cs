/*
 * Runs as a console job that calls one database procedure, then mails up to two HTML reports built
 * from query results, and logs progress and errors to a file beside the executable. A failed
 * procedure call is logged and does not stop the reports. The first report lists employees
 * recorded today whose mail status is still empty. After a successful send it marks today's rows,
 * so a rerun on the same day finds nothing. The second report lists employees with little recorded
 * attendance in the 90 days after a return. All steps share one query helper, one mail service and
 * one log writer, and an exception in either report is logged and skips whatever remains.
 */
using System;
using System.Linq;
using Long_Absentee.Mail_Service;
using System.Data;
using System.Web;
using System.Data.OleDb;
using System.IO;
using System.Reflection;

namespace Long_Absentee
{
    /// <summary>
    /// Holds only the entry point; all working state lives in locals of Main.
    /// </summary>
    class Program
    {
        /// <summary>
        /// args is never read; what the job does is fixed by the queries and recipients in the
        /// body.
        /// </summary>
        static void Main(string[] args)
        {
            // The path comes from the assembly location rather than the working directory, so the
            // log lands beside the executable even when the process starts from another folder.
            string exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

             // File.CreateText replaces any existing log, so the file holds only the latest run.
             // The using block disposes the writer, flushing the log even if Main leaves by an
             // uncaught exception.
             using (StreamWriter sw = File.CreateText(exeFolder + @"\logfile.txt"))
            {
              
            // Reused for both report queries; each assignment replaces the earlier DataSet.
            DataSet dsnew;
            // Receives the mail service's reply text, which is compared with "SENT" to decide
            // success.
            string finalstring = string.Empty;
            // These start empty and are filled per report. The second report sets sender and
            // recipients again, because the first report fills them only when it has rows.
            string FROM_EMAIL = string.Empty;
            string TO_EMAIL = "";
            string CC_EMAIL = string.Empty;
            string BCC_EMAIL = string.Empty;
            string EMAIL_SUBJECT = string.Empty;
            // Both services are created outside every try block, so a failure while constructing
            // them is not logged by the catches below and ends Main.
            Mail_WebServices mailservices = new Mail_WebServices();
            operation o = new operation();
            string sq = string.Empty;
            // This try covers only the procedure call, so the reports still run after a failure,
            // on whatever data the tables already hold.
            try
            {
                // Called with no parameters before either report query, so both reports read the
                // tables after it has run.
                o.ProcExecNoParam("schedular_process.LONG_ABSENT");
                // Written only when the call returns without throwing.
                sw.WriteLine("schedular_process.LONG_ABSENT: Success");
            }
            catch (Exception ex)
            {
                // Only the message is logged; stack trace and inner exceptions are dropped.
                sw.WriteLine("Exception Message:" + ex.Message);
            }

                // One try spans both reports, so an exception in the first report also skips the
                // second and goes straight to the catch at the end.
                try
                {
 // A row qualifies only when its audit date falls on today and MAIL_STATUS is still NULL. TRUNC
 // drops the time, so a row audited late yesterday is excluded today. LAST_PRESENT_DATE is
 // formatted as text by the database. ORDER BY 1 sorts by EMP_CODE, the first selected column,
 // which fixes the serial numbers in the mail.
 sq = " SELECT distinct EMP_CODE, EMP_NAME, GRADE, DIVISION_CODE, REGION_CODE, CONTROLLING_CODE, BRANCH_CODE, TO_CHAR(LAST_PRESENT_DATE,'DD-MON-YYYY') LAST_PRESENT_DATE,  " +
     " REMARKS FROM HTP_EMP_LOA_DATA A where TRUNC(AUD_DATE) = TRUNC(SYSDATE) and MAIL_STATUS IS NULL ORDER BY 1 ";


                // Only the first table of the returned DataSet is read below.
                dsnew = o.DTSET(sq);
                // With no qualifying rows, nothing is mailed or updated and the run moves on to
                // the second report.
                if (dsnew.Tables[0].Rows.Count > 0)
                {

                    FROM_EMAIL = "donotreply@company.example";
                    TO_EMAIL = string.Empty;
                    BCC_EMAIL = string.Empty;
                    CC_EMAIL = string.Empty;
                    EMAIL_SUBJECT = "Long Absentee Employees";
                    // Start and End lines bracket this report in the log. End is written after
                    // either outcome of the send check, so a Start without an End means an
                    // exception occurred in between.
                    sw.WriteLine("-----------------------------**** Supervisor Review ****-----------------------------");
                    sw.WriteLine("Start :" + System.DateTime.Now.ToString());

                    // The body is one HTML string built in four parts: a greeting table, a
                    // bordered data table with a header row, one row per result, and a signature
                    // table. The mso- style properties and the MsoNormal class are Microsoft
                    // Office formatting hints.
                    string STRFIN = " <table align='left' cellpadding='40' cellspacing='40' class='auto-style1' style='mso-cellspacing: 0in; mso-yfti-tbllook: 1184;   " +
                     " mso-table-lspace: 2.25pt; mso-table-rspace: 2.25pt; mso-table-anchor-vertical: paragraph; mso-table-anchor-horizontal: column; mso-table-left: left; " +
                     " mso-padding-alt: 0in 0in 0in 0in' width='100%'>" +
                    "<tr>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "Dear Sir/Madam,</p>" +
                        "</td> " +
                   "</tr> " +
"<tr> <td> </td> </tr>" +
                   "<tr>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "Yesterday below employees register as Long absentee in System.</p>" +
                        "</td> " +
                   "</tr> " +
"<tr> <td> </td> </tr>" +
        
                   "<tr>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "This is for your Information.</p>" +
                        "</td> " +
                   "</tr> <tr> <td> </td> </tr> </table> ";


                    // The header cells must stay in the same order as the cells appended in the
                    // loop below. The CATOGERY column shows GRADE, and LONG ABSENTEE DATE shows
                    // LAST_PRESENT_DATE.
                    STRFIN = STRFIN + " <table align='left' border='1' cellpadding='0' cellspacing='0' class='auto-style1' style='mso-cellspacing: 0in; mso-yfti-tbllook: 1184;  " +
                     " mso-table-lspace: 2.25pt; mso-table-rspace: 2.25pt; mso-table-anchor-vertical: paragraph; mso-table-anchor-horizontal: column; mso-table-left: left; " +
                     " mso-padding-alt: 0in 0in 0in 0in' width='1000'>" +
                    "<tr>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>Sr.No.</b></p>" +
                        "</td>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>DIVISION</b></p>" +
                        "</td>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>REGION </b>" +
                            "</p>" +
                        "</td>" +

                         "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>CNTR</b></p>" +
                        "</td>" +

                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>BRANCH</b></p>" +
                        "</td>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>EMP CODE</b></p>" +
                        "</td>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>EMP NAME</b>" +
                            "</p>" +
                        "</td>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>CATOGERY</b></p>" +
                        "</td>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>LONG ABSENTEE DATE </b>" +
                            "</p>" +
                        "</td>" +
 "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b> REMARKS </b>" +
                            "</p>" +
                        "</td>" +
                    "</tr> ";


                    // The serial number is i + 1, so three rows read 1, 2, 3 in the order the
                    // query sorted them.
                    for (int i = 0; i < dsnew.Tables[0].Rows.Count; i++)
                    {
                        // Each cell reads a column by name. A name missing from the SELECT would
                        // throw, be caught by the outer catch, and skip the mail. A NULL value
                        // becomes DBNull, whose ToString is an empty string, so a NULL REMARKS
                        // gives an empty cell.
                        STRFIN = STRFIN + "<tr>" +
                        "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                               " " + (i + 1) + " " +
                            "</p>" +
                        "</td>" +
                        "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                                " " + dsnew.Tables[0].Rows[i]["DIVISION_CODE"].ToString() + "  " +
                            "</p>" +
                        "</td>" +
                        "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                                " " + dsnew.Tables[0].Rows[i]["REGION_CODE"].ToString() + "  " +
                            "</p>" +
                        "</td>" +


                        "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                                "" + dsnew.Tables[0].Rows[i]["CONTROLLING_CODE"].ToString() + "  </p>" +
                        "</td>" +
                        "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                                "" + dsnew.Tables[0].Rows[i]["BRANCH_CODE"].ToString() + "  </p>" +
                        "</td>" +
                        "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                                "" + dsnew.Tables[0].Rows[i]["EMP_CODE"].ToString() + "  </p>" +
                        "</td>" +
                        "<td>" +
                            "<p align='left' class='MsoNormal'>" +
                                "" + dsnew.Tables[0].Rows[i]["EMP_NAME"].ToString() + "  </p>" +
                        "</td>" +
                        "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                                "" + dsnew.Tables[0].Rows[i]["GRADE"].ToString() + "  </p>" +
                        "</td>" +
                        "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                                "" + dsnew.Tables[0].Rows[i]["LAST_PRESENT_DATE"].ToString() + "  </p>" +
                        "</td>" +
 "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                                "" + dsnew.Tables[0].Rows[i]["REMARKS"].ToString() + "  </p>" +
                        "</td>" +
                    "</tr>";
                    }




                    // Closes the data table before the signature table is appended.
                    STRFIN = STRFIN + " </table> ";
                    STRFIN = STRFIN + " <table align='left' cellpadding='0' cellspacing='0' class='auto-style1' style='mso-cellspacing: 0in; mso-yfti-tbllook: 1184;  " +
                     " mso-table-lspace: 2.25pt; mso-table-rspace: 2.25pt; mso-table-anchor-vertical: paragraph; mso-table-anchor-horizontal: column; mso-table-left: left; " +
                     " mso-padding-alt: 0in 0in 0in 0in' width='100%'>" +
                     "<tr><td></td></tr>" +
                    "<tr>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "Regards,</p>" +
                        "</td> " +
                   "</tr> " +
                   "<tr>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "HR team.</p>" +
                        "</td> " +
                   "</tr> </table>";

                    // Reset so the comparison below sees only this send's reply.
                    finalstring = string.Empty;

                    // Recipients are fixed in code: no CC, and two addresses each for BCC and To.
                    CC_EMAIL = ""; BCC_EMAIL = "web.admin@company.example,it.support@partner.example";

                    TO_EMAIL = "hr.lead@company.example,hr.mis@company.example";

                    // The sender is passed as both of the first two arguments. The reply text
                    // alone decides whether today's rows get marked.
                    finalstring = mailservices.MailSendReplyTo(FROM_EMAIL, FROM_EMAIL, TO_EMAIL, CC_EMAIL, BCC_EMAIL, EMAIL_SUBJECT, STRFIN);

                    // ToUpper makes the check ignore case, so "Sent" counts as success, while any
                    // other text, including an empty string, counts as failure. A null reply would
                    // throw here and land in the outer catch, skipping the second report.
                    if (finalstring.ToUpper() != "SENT")
                    {
                        // The failure notice goes to one admin recipient, and its own reply is not
                        // checked. The rows keep MAIL_STATUS NULL, so a rerun the same day lists
                        // them again. From the next day the date filter no longer matches them, so
                        // this job never mails them.
                        mailservices.MailSendReplyTo(FROM_EMAIL, "web.admin@company.example", "web.admin@company.example", "", "", "Long Absentee Email Not Sent", "Email Not Sent");
                    }
                    else
                    {

                        sq = "";
                        // The update filters only on today's audit date, not on MAIL_STATUS. Every
                        // row audited today is marked, and MAIL_SENT_DATE is set to the current
                        // time on each.
                        sq = "UPDATE  HTP_EMP_LOA_DATA SET MAIL_STATUS=" + "'SENT'" + ", MAIL_SENT_DATE=SYSDATE  WHERE TRUNC(AUD_DATE) = TRUNC(SYSDATE) ";
                        // If this update does not take effect after the mail has gone, the rows
                        // stay unmarked and a same-day rerun mails them again.
                        o.sqedit(sq);

                    }

                    sw.WriteLine("End :" + System.DateTime.Now.ToString());
                    sw.WriteLine("-----------------------------******************-----------------------------");
                    // Empties the tables; the variable is reassigned by the second query in any
                    // case.
                    dsnew.Clear();
                }


                #region SENT LONG ABSENTEE ATENDNACE DATA LATER THEN 90 DAYS



                // TEST holds one row per active employee whose latest hire record is a return
                // (ACTION_TYPE 'RFL'). The latest record is found by the greatest
                // EFFECTIVE_FROM_DATE, with ties broken by the greatest ACTION_SERIAL. The window
                // is 90 days counted from the return date, including that day. Until that 90th day
                // comes the window is NULL, so the join below finds no attendance and the employee
                // is not listed yet.
                sq = " WITH TEST AS(" +
            "select A.EMP_CODE, B.FULL_NAME,COMMON.DIVNAME(DIVISION_CODE)DIVISION,REGION_CODE,CONTROLLING_CODE,BRANCH_CODE,a.EFFECTIVE_FROM_DATE," +
            "(CASE WHEN EFFECTIVE_FROM_DATE+89> TRUNC(SYSDATE) THEN NULL ELSE EFFECTIVE_FROM_DATE+89 END) EFFECTIVE_TO_DATE" +
             " from htt_emp_hire a,HTM_EMPLOYEE B where " +
             "a.EFFECTIVE_FROM_DATE=(select max(b.EFFECTIVE_FROM_DATE) from htt_emp_hire b where a.emp_code=b.emp_code )" +
            " and a.ACTION_SERIAL=(select max(c.ACTION_SERIAL) from htt_emp_hire c where a.emp_code=c.emp_code and a.EFFECTIVE_FROM_DATE=c.EFFECTIVE_FROM_DATE)" +
            " AND A.EMP_CODE=B.EMP_CODE AND A.HR_STATUS='ACTIVE'" +
            " AND ACTION_TYPE='RFL')" +

            "select * from (" +
            " SELECT A.EMP_CODE,FULL_NAME,DIVISION,B.REGION_CODE,B.CONTROLLING_CODE,B.BRANCH_CODE,to_char(EFFECTIVE_FROM_DATE,'DD-MON-YYYY')EFFECTIVE_FROM_DATE,to_char(B.EFFECTIVE_TO_DATE,'DD-MON-YYYY') EFFECTIVE_TO_DATE,COUNT(*) TOTAL_DAYS," +
            " SUM(CASE WHEN EMP_IN_TIME IS NOT NULL-- or ATTENDANCE_STATUS like 'PRESENT%' \r\n" +
            " THEN 1 ELSE 0 END) ACTUAL_ATT_DAYS" +
            " FROM HTP_ATTENDANCE_PROCESS A,TEST B " +
            " WHERE A.EMP_CODE=B.EMP_CODE AND A.ATTENDANCE_DATE BETWEEN B.EFFECTIVE_FROM_DATE AND B.EFFECTIVE_TO_DATE " +
            " GROUP BY A.EMP_CODE,FULL_NAME,DIVISION,B.REGION_CODE,B.CONTROLLING_CODE,B.BRANCH_CODE,EFFECTIVE_FROM_DATE,EFFECTIVE_TO_DATE order by DIVISION)" +
            " where ACTUAL_ATT_DAYS<=3";

                // Unlike the first mail, nothing is marked after this one goes out. The same
                // employees are listed again every day until their latest hire record changes.
                dsnew = o.DTSET(sq);
                // The outer query inner-joins attendance rows dated inside each window. TOTAL_DAYS
                // counts those rows, and ACTUAL_ATT_DAYS counts the ones with an in-time. An
                // employee is listed when that count is at most 3: 90 rows with 3 in-times are
                // listed, with 4 they are not. An employee with no attendance rows in the window
                // drops out of the join and is not listed. The SQL line comment ends at its \r\n,
                // which keeps THEN in the query; without the line break the rest of the statement
                // would be commented out.
                if (dsnew.Tables[0].Rows.Count > 0)
                {

                    // The subject set here is the one used when sending; sender and recipients are
                    // set again just before the send.
                    EMAIL_SUBJECT = "Attendance Data Not Available After 90 Days of RFL ";
                    sw.WriteLine("-----------------------------**** After RFL 90 Days Attendance Data ****-----------------------------");
                    sw.WriteLine("Start :" + System.DateTime.Now.ToString());

                    // Same layout as the first report, but this data table has eleven columns
                    // instead of ten.
                    string STRFIN = " <table align='left'  class='auto-style1' style='mso-cellspacing: 0in; mso-yfti-tbllook: 1184;   " +
                     " mso-table-lspace: 2.25pt; mso-table-rspace: 2.25pt; mso-table-anchor-vertical: paragraph; mso-table-anchor-horizontal: column; mso-table-left: left; " +
                     " mso-padding-alt: 0in 0in 0in 0in' width='100%'>" +
                    "<tr>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "Dear Sir/Madam,</p>" +
                        "</td> " +
                   "</tr> " +
"<tr> <td> </td> </tr>" +
                   "<tr>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "Attendance Data Not Available After 90 Days of RFL .</p>" +
                        "</td> " +
                   "</tr> " +
"<tr> <td> </td> </tr>" +
                   "<tr>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "This is for your Information.</p>" +
                        "</td> " +
                   "</tr> <tr> <td> </td> </tr> </table> ";


                    // The header order must match the cells appended in the loop. DIVISION shows
                    // the value from COMMON.DIVNAME, not the raw division code. From Date and To
                    // DATE are the window bounds, formatted in SQL.
                    STRFIN = STRFIN + " <table align='left' border='1' cellpadding='0' cellspacing='0' class='auto-style1' style='mso-cellspacing: 0in; mso-yfti-tbllook: 1184;  " +
                     " mso-table-lspace: 2.25pt; mso-table-rspace: 2.25pt; mso-table-anchor-vertical: paragraph; mso-table-anchor-horizontal: column; mso-table-left: left; " +
                     " mso-padding-alt: 0in 0in 0in 0in' width='1000'>" +
                    "<tr>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>Sr.No.</b></p>" +
                        "</td>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>DIVISION</b></p>" +
                        "</td>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>REGION </b>" +
                            "</p>" +
                        "</td>" +

                         "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>CNTR</b></p>" +
                        "</td>" +

                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>BRANCH</b></p>" +
                        "</td>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>EMP CODE</b></p>" +
                        "</td>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>EMP NAME</b>" +
                            "</p>" +
                        "</td>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>From Date</b></p>" +
                        "</td>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b>To DATE </b>" +
                            "</p>" +
                        "</td>" +
                         "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b> Total Days </b>" +
                            "</p>" +
                        "</td>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "<b> Actual Attendance Days </b>" +
                            "</p>" +
                        "</td>" +
                    "</tr> ";


                    // The serial number is i + 1, counted over the rows as the DataSet returns
                    // them.
                    for (int i = 0; i < dsnew.Tables[0].Rows.Count; i++)
                    {
                        // EFFECTIVE_TO_DATE is never empty here. A NULL window end makes BETWEEN
                        // unknown, so such employees never reach the result.
                        STRFIN = STRFIN + "<tr>" +
                        "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                               " " + (i + 1) + " " +
                            "</p>" +
                        "</td>" +
                        "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                                " " + dsnew.Tables[0].Rows[i]["DIVISION"].ToString() + "  " +
                            "</p>" +
                        "</td>" +
                        "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                                " " + dsnew.Tables[0].Rows[i]["REGION_CODE"].ToString() + "  " +
                            "</p>" +
                        "</td>" +


                        "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                                "" + dsnew.Tables[0].Rows[i]["CONTROLLING_CODE"].ToString() + "  </p>" +
                        "</td>" +
                        "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                                "" + dsnew.Tables[0].Rows[i]["BRANCH_CODE"].ToString() + "  </p>" +
                        "</td>" +
                        "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                                "" + dsnew.Tables[0].Rows[i]["EMP_CODE"].ToString() + "  </p>" +
                        "</td>" +
                        "<td>" +
                            "<p align='left' class='MsoNormal'>" +
                                "" + dsnew.Tables[0].Rows[i]["FULL_NAME"].ToString() + "  </p>" +
                        "</td>" +
                        "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                                "" + dsnew.Tables[0].Rows[i]["EFFECTIVE_FROM_DATE"].ToString() + "  </p>" +
                        "</td>" +
                        "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                                "" + dsnew.Tables[0].Rows[i]["EFFECTIVE_TO_DATE"].ToString() + "  </p>" +
                        "</td>" +
 "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                                "" + dsnew.Tables[0].Rows[i]["TOTAL_DAYS"].ToString() + "  </p>" +
                        "</td>" +
 "<td>" +
                            "<p align='center' class='MsoNormal'>" +
                                "" + dsnew.Tables[0].Rows[i]["ACTUAL_ATT_DAYS"].ToString() + "  </p>" +
                        "</td>" +
                    "</tr>";
                    }




                    // Closes the data table before the signature table is appended.
                    STRFIN = STRFIN + " </table> ";

                    // The signature table repeats the first report's closing.
                    STRFIN = STRFIN + "</br> <table align='left' cellpadding='0' cellspacing='0' class='auto-style1' style='mso-cellspacing: 0in; mso-yfti-tbllook: 1184;  " +
                     " mso-table-lspace: 2.25pt; mso-table-rspace: 2.25pt; mso-table-anchor-vertical: paragraph; mso-table-anchor-horizontal: column; mso-table-left: left; " +
                     " mso-padding-alt: 0in 0in 0in 0in' width='100%'>" +
                     "<tr><td></td></tr>" +
                    "<tr>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "Regards,</p>" +
                        "</td> " +
                   "</tr> " +
                   "<tr>" +
                        "<td>" +
                            "<p class='MsoNormal'>" +
                                "HR team.</p>" +
                        "</td> " +
                   "</tr> </table>";

                    // Reset so the check below sees only this send's reply.
                    finalstring = string.Empty;
                    // Set again here because the first report assigns the sender only when it had
                    // rows; otherwise this value would still be empty.
                    FROM_EMAIL = "donotreply@company.example";
                    TO_EMAIL = "hr.lead@company.example,hr.mis@company.example";

                    CC_EMAIL = ""; BCC_EMAIL = "web.admin@company.example,it.support@partner.example";

                    // The reply only decides whether a failure notice goes out; no table is
                    // updated either way.
                    finalstring = mailservices.MailSendReplyTo(FROM_EMAIL, FROM_EMAIL, TO_EMAIL, CC_EMAIL, BCC_EMAIL, EMAIL_SUBJECT, STRFIN);

                    // Same case-insensitive comparison as the first report. With no else branch, a
                    // successful send changes no data.
                    if (finalstring.ToUpper() != "SENT")
                    {
                        // This failure notice goes to both admin recipients, unlike the first
                        // report's notice, and its reply is not checked.
                        mailservices.MailSendReplyTo(FROM_EMAIL, "web.admin@company.example", "web.admin@company.example,it.support@partner.example", "", "", "Attendance Data Not Available After 90- Days of RFL Email Not Sent", "Attendance Data Not Available After 45 Days of RFL Email Not Sent");
                    }

                    // End is written whether or not the send succeeded, as in the first report.
                    sw.WriteLine("End :" + System.DateTime.Now.ToString());
                    sw.WriteLine("-----------------------------******************-----------------------------");
                    // Empties the tables once the mail has been built and sent.
                    dsnew.Clear();
                }

                #endregion

                }
                catch (Exception ex)
                {
                    // Catches failures from either report, including a null reply, a missing
                    // column or a failed query. Only the message is logged. The catch sits inside
                    // the using block, so the writer is still open here.
                    sw.WriteLine("Exception Message:" + ex.Message);
                }
            }
        }
    }
}
