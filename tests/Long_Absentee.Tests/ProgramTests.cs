/*
 * Runs the built program end to end against the database and the mail folder. Each test clears the
 * data, seeds employees, attendance and hire records, runs the program, then checks the pickup
 * folder's mails, the log, and MAIL_STATUS in HTP_EMP_LOA_DATA. The cases are long absentees
 * mailed once, rows left unmarked when delivery fails, the 90-day RFL report, and a mail call that
 * cannot connect.
 */
using System.IO;
using Xunit;
using static Long_Absentee.Tests.Db;

namespace Long_Absentee.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// A row counts as sent only if it is marked SENT and also has a send date.
        /// </summary>
        const string Sent = "SELECT COUNT(*) FROM HTP_EMP_LOA_DATA WHERE MAIL_STATUS = 'SENT' AND MAIL_SENT_DATE IS NOT NULL";

        public ProgramTests() => Clear();

        [Fact]
        public void Long_absentees_are_mailed_once_and_marked_sent()
        {
            // The last attendance is 45, 30 and 1 days back. The first two are expected in the
            // mail and the third is not, so the cutoff lies between 1 and 30 days.
            Employee("LA-0001", "D1");
            Attend("LA-0001", 45);
            Employee("LA-0002", "D1");
            Attend("LA-0002", 30);
            Employee("LA-0003", "D1");
            Attend("LA-0003", 1);

            Assert.Contains("Supervisor Review", Run());
            string mail = Assert.Single(Mails("Long Absentee Employees"));
            Assert.Contains("LA-0001", mail);
            Assert.Contains("LA-0002", mail);
            Assert.DoesNotContain("LA-0003", mail);
            Assert.Contains("To: hr.lead@company.example, hr.mis@company.example", mail);
            // The To line is written by the mail writer from parsed addresses, while the Bcc
            // header keeps the comma-joined text as passed, hence the different separators.
            Assert.Contains("Bcc: web.admin@company.example,it.support@partner.example", mail);
            // One row is marked sent for each mailed absentee.
            Assert.Equal(2, Count(Sent));

            // The log holds only the latest run, which finds nothing new to mail.
            Assert.DoesNotContain("Supervisor Review", Run());
            // Still one mail, so the second run sent nothing new.
            Assert.Single(Mails("Long Absentee Employees"));
        }

        [Fact]
        public void Long_absentees_stay_unmarked_when_the_mail_is_not_sent()
        {
            Employee("LA-0001", "D1");
            Attend("LA-0001", 45);

            // Without its pickup folder the mail service answers with the error instead of "SENT".
            Directory.Move(Pickup, Pickup + ".off");
            // The finally block restores the folder even if Run's exit-code assertion fails, so
            // later tests still find Pickup.
            try
            {
                Run();
            }
            finally
            {
                Directory.Move(Pickup + ".off", Pickup);
            }
            Assert.Equal(0, Count(Sent));
            // LA-0001's single row stays with a NULL status rather than a failure mark.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM HTP_EMP_LOA_DATA WHERE MAIL_STATUS IS NULL"));
        }

        [Fact]
        public void Returns_with_at_most_three_days_attended_in_90_are_reported()
        {
            // The division gets a name so the report can show "Ninth Division".
            Exec("INSERT INTO COMMON.DIVISION VALUES (:code, :name)", P("code", "D9"), P("name", "Ninth Division"));
            Employee("RF-0001", "D9");
            Hire("RF-0001", 100, 1, "RFL");
            // Days 100 down to 96 are recorded, and day % 2 marks 99 and 97 present: five days on
            // record, two attended, as asserted at the end.
            for (int day = 100; day > 95; day--)
                Attend("RF-0001", day, day % 2);
            Employee("RF-0002", "D9");
            Hire("RF-0002", 100, 1, "RFL");
            // Four days, all present, is more than three attended, so RF-0002 is left out.
            for (int day = 100; day > 96; day--)
                Attend("RF-0002", day);
            // A later record on the same day than the return: the return is no longer the latest.
            Employee("RF-0003", "D9");
            Hire("RF-0003", 100, 1, "RFL");
            // Same day as the RFL record, but with serial 2.
            Hire("RF-0003", 100, 2, "TRANSFER");
            Attend("RF-0003", 99);
            // Back for less than 90 days: not listed yet, however few days attended.
            Employee("RF-0004", "D9");
            // The return was only 20 days ago.
            Hire("RF-0004", 20, 1, "RFL");
            Attend("RF-0004", 19);

            Run();
            // The subject ends with a space, and Mails matches up to \r\n, so that space must
            // stay.
            string mail = Assert.Single(Mails("Attendance Data Not Available After 90 Days of RFL "));
            Assert.Contains("RF-0001", mail);
            Assert.DoesNotContain("RF-0002", mail);
            Assert.DoesNotContain("RF-0003", mail);
            Assert.DoesNotContain("RF-0004", mail);
            Assert.Contains("Ninth Division", mail);
            // Five days on record, two of them attended.
            Assert.Contains("'MsoNormal'>5  </p></td><td><p align='center' class='MsoNormal'>2  </p>", mail);
        }

        [Fact]
        public void A_failing_mail_call_is_logged_and_ends_the_run()
        {
            Employee("LA-0001", "D1");
            Attend("LA-0001", 45);
            Employee("RF-0001", "D1");
            Hire("RF-0001", 100, 1, "RFL");
            Attend("RF-0001", 99);

            // A copy of the program whose mail service address has nothing listening.
            string copy = Path.Combine(Path.GetTempPath(), "Long_Absentee.unreachable");
            Directory.CreateDirectory(copy);
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(Program)))
                File.Copy(file, Path.Combine(copy, Path.GetFileName(file)), true);
            string config = Path.Combine(copy, "Long_Absentee.exe.config");
            // Replacing port 8091 with port 1 in the copied config leaves the mail address with
            // nothing listening.
            File.WriteAllText(config, File.ReadAllText(config).Replace("localhost:8091", "localhost:1"));

            string log = Run(Path.Combine(copy, "Long_Absentee.exe"));
            // The long absent step is logged as a success and the exception message follows. The
            // RFL step's text never appears, and no row is marked sent.
            Assert.Contains("schedular_process.LONG_ABSENT: Success", log);
            Assert.Contains("Exception Message:", log);
            Assert.DoesNotContain("After RFL 90 Days", log);
            Assert.Equal(0, Count(Sent));
        }
    }
}
