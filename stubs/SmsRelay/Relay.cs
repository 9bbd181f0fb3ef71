// Stand-in for the SMS relay agent, which cannot be had here. Each pass makes this month's and
// last month's log tables (VELLARIA_SMS_LOG_yyyyMM, VELLARIA_MMS_LOG_yyyyMM) and moves the queued
// VELLARIA_SMS / VELLARIA_MMS rows whose request_date has come into this month's log, with their
// sent and delivered dates and a result: "6" delivered, "8" for a receiver that is no mobile
// number. `--once` runs one pass; otherwise it passes every five seconds.
using System;
using System.Threading;
using MySqlConnector;

namespace SmsRelay
{
    public static class Relay
    {
        public static readonly string ConnectionString =
            (Environment.GetEnvironmentVariable("POINT_DB_SERVER") ?? "Server=127.0.0.1;Port=3306;User ID=point;Password=point;")
            + "Database=PointSMS";

        public static void Main(string[] args)
        {
            do
            {
                Pass(ConnectionString);
                if (args.Length == 0) Thread.Sleep(5000);
            } while (args.Length == 0 || args[0] != "--once");
        }

        // The log columns stand where Chk_User, SMSController and ReportController read them.
        private const string SmsLog = @"CREATE TABLE IF NOT EXISTS VELLARIA_SMS_LOG_{0} (
            MSG_ID int unsigned NOT NULL PRIMARY KEY, TYPE varchar(2), STATUS varchar(2), PRIORITY varchar(2),
            REQUEST_DATE datetime, SENDER varchar(20), RECEIVER varchar(20), USER_NAME varchar(100),
            CONTENTS varchar(2000), DELIVER_DATE datetime, SENT_DATE datetime, TELECOM varchar(10),
            RESULT varchar(4), RESULT_MESSAGE varchar(100), USER_ID varchar(50), SMS_CHK varchar(1))";

        private const string MmsLog = @"CREATE TABLE IF NOT EXISTS VELLARIA_MMS_LOG_{0} (
            MSG_ID int unsigned NOT NULL PRIMARY KEY, TYPE varchar(2), STATUS varchar(2), PRIORITY varchar(2),
            REQUEST_DATE datetime, SENDER varchar(20), RECEIVER varchar(20), USER_NAME varchar(100),
            SUBJECT varchar(200), CONTENTS varchar(4000), FILE_CNT int, FILE_PATH1 varchar(200),
            FILE_PATH2 varchar(200), FILE_PATH3 varchar(200), DELIVER_DATE datetime, SENT_DATE datetime,
            TELECOM varchar(10), RESULT varchar(4), RESULT_MESSAGE varchar(100), USER_ID varchar(50), SMS_CHK varchar(1))";

        private const string Mobile = "REPLACE(receiver, '-', '') REGEXP '^01[016789][0-9]{7,8}$'";

        private const string Result = "IF(" + Mobile + ", '6', '8'), IF(" + Mobile + ", '성공', '수신번호 오류')";

        public static void Pass(string connectionString)
        {
            var now = DateTime.Now;
            var month = now.ToString("yyyyMM");
            using var db = new MySqlConnection(connectionString);
            db.Open();
            foreach (var m in new[] { now.AddMonths(-1).ToString("yyyyMM"), month })
            {
                Run(db, null, string.Format(SmsLog, m), now);
                Run(db, null, string.Format(MmsLog, m), now);
            }
            using var tx = db.BeginTransaction();
            Run(db, tx, $@"INSERT INTO VELLARIA_SMS_LOG_{month} (MSG_ID, TYPE, STATUS, PRIORITY, REQUEST_DATE, SENDER,
                RECEIVER, USER_NAME, CONTENTS, DELIVER_DATE, SENT_DATE, TELECOM, RESULT, RESULT_MESSAGE, USER_ID)
                SELECT msg_id, type, '3', priority, request_date, sender, receiver, user_name, contents,
                @now, @now, '', {Result}, user_id FROM VELLARIA_SMS WHERE request_date <= @now", now);
            Run(db, tx, "DELETE FROM VELLARIA_SMS WHERE request_date <= @now", now);
            Run(db, tx, $@"INSERT INTO VELLARIA_MMS_LOG_{month} (MSG_ID, TYPE, STATUS, PRIORITY, REQUEST_DATE, SENDER,
                RECEIVER, USER_NAME, SUBJECT, CONTENTS, FILE_CNT, DELIVER_DATE, SENT_DATE, TELECOM, RESULT,
                RESULT_MESSAGE, USER_ID)
                SELECT msg_id, type, '3', priority, request_date, sender, receiver, user_name, subject, contents,
                0, @now, @now, '', {Result}, user_id FROM VELLARIA_MMS WHERE request_date <= @now", now);
            Run(db, tx, "DELETE FROM VELLARIA_MMS WHERE request_date <= @now", now);
            tx.Commit();
        }

        private static void Run(MySqlConnection db, MySqlTransaction tx, string sql, DateTime now)
        {
            using var cmd = new MySqlCommand(sql, db, tx);
            cmd.Parameters.AddWithValue("@now", now);
            cmd.ExecuteNonQuery();
        }
    }
}
