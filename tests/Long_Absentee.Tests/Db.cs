/*
 * Shared helpers for both test classes. They build Varchar2 parameters, write and count rows
 * through operation, and empty the tables and mail folder before each test. They also start the
 * built program under mono, read its log, and pick mails out of the pickup folder by subject.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Oracle.DataAccess.Client;
using Xunit;

// The tests share one database and one mail folder, so none run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Long_Absentee.Tests
{
    /// <summary>Test data written through operation, values as parameters, and the program run as the scheduler runs it.</summary>
    static class Db
    {
        /// <summary>
        /// The program under test is the executable built next to the test assembly.
        /// </summary>
        public static readonly string Program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Long_Absentee.exe");

        // The mail stand-in writes into stubs/mail (stubs/setup.sh).
        public static readonly string Pickup = Path.Combine(FindRoot(AppDomain.CurrentDomain.BaseDirectory), "stubs", "mail");

        /// <summary>
        /// Walks up the parent folders until it reaches the one holding Long_Absentee.slnx. Past
        /// the filesystem root, GetDirectoryName returns null and Path.Combine throws
        /// ArgumentNullException.
        /// </summary>
        static string FindRoot(string dir) => File.Exists(Path.Combine(dir, "Long_Absentee.slnx")) ? dir : FindRoot(Path.GetDirectoryName(dir));

        /// <summary>
        /// The type is always Varchar2 whatever the value, so an int such as daysBack is bound as
        /// the object stored in Value.
        /// </summary>
        public static OracleParameter P(string name, object value) => new OracleParameter(name, OracleDbType.Varchar2) { Value = value };

        public static void Exec(string sql, params OracleParameter[] parameters)
        {
            // Each call opens its own operation and closes it with closecon afterwards.
            var o = new operation();
            o.QueryParamExec(sql, parameters);
            o.closecon();
        }

        /// <summary>
        /// Reads the first column of the first row, so the query must yield one scalar row, such as
        /// a COUNT(*).
        /// </summary>
        public static int Count(string sql) => Convert.ToInt32(new operation().DTSET(sql).Tables[0].Rows[0][0]);

        public static void Clear()
        {
            // Empties every table the tests fill and deletes the .eml files, so each test starts
            // with no rows and no mail. GetFiles throws if the Pickup folder does not exist.
            foreach (var table in new[] { "HTP_EMP_LOA_DATA", "HTP_ATTENDANCE_PROCESS", "HTT_EMP_HIRE", "HTM_EMPLOYEE", "COMMON.DIVISION" })
                Exec("DELETE FROM " + table);
            foreach (var mail in Directory.GetFiles(Pickup, "*.eml"))
                File.Delete(mail);
        }

        /// <summary>
        /// The insert goes by column position, so the values must follow the table's column order.
        /// Every employee gets grade G1 and region R1, which OperationTests relies on.
        /// </summary>
        public static void Employee(string code, string division) =>
            Exec("INSERT INTO HTM_EMPLOYEE VALUES (:code, :name, 'G1', :division, 'R1', 'C1', 'B1')", P("code", code), P("name", "Name of " + code), P("division", division));

        /// <summary>A day of attendance, the given number of days back; present days have an in-time.</summary>
        public static void Attend(string code, int daysBack, int present = 1) =>
            Exec("INSERT INTO HTP_ATTENDANCE_PROCESS SELECT :code, TRUNC(SYSDATE) - :days, CASE WHEN :present = 1 THEN SYSDATE END",
                P("code", code), P("days", daysBack), P("present", present));

        /// <summary>
        /// The serial orders hire records that fall on the same day.
        /// </summary>
        public static void Hire(string code, int daysBack, int serial, string type) =>
            Exec("INSERT INTO HTT_EMP_HIRE VALUES (:code, TRUNC(SYSDATE) - :days, :serial, :type, 'ACTIVE')", P("code", code), P("days", daysBack), P("serial", serial), P("type", type));

        /// <summary>Runs the program in its folder and returns its log.</summary>
        public static string Run(string program = null)
        {
            // The path is quoted so that a folder with spaces reaches mono as one argument.
            var start = new ProcessStartInfo("mono", "\"" + (program ?? Program) + "\"") { UseShellExecute = false };
            // MONO_IOMAP=all makes Mono's file access ignore case and accept backslashes in paths.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = System.Diagnostics.Process.Start(start))
            {
                process.WaitForExit();
                // A nonzero exit code fails the test before the log is read.
                Assert.Equal(0, process.ExitCode);
            }
            // The log is read from the folder of the program that ran, so a copied program yields
            // its own log.
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(program ?? Program), "logfile.txt"));
        }

        /// <summary>
        /// Matching the whole Subject header up to \r\n keeps one subject from matching another
        /// that merely begins with it.
        /// </summary>
        public static string[] Mails(string subject) =>
            Directory.GetFiles(Pickup, "*.eml").Select(File.ReadAllText).Where(m => m.Contains("Subject: " + subject + "\r\n")).ToArray();
    }
}
