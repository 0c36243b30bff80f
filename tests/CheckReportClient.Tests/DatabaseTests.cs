/*
 * Runs xUnit tests of ReportContext against a fresh SQLite file. xUnit builds a new instance for
 * every test, so the constructor points the static Settings.Location at a unique temporary file
 * and creates the four tables with raw SQL, and Dispose deletes the file. Because ReportContext
 * reads the path when constructed, every context in a test uses that file. Each test repeats one
 * window's database work: changing an organization, storing and filtering a submission, and
 * looking up replies.
 */
using System;
using System.Data.Entity;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using CheckReportClient.Classes;
using CheckReportClient.Database;
using Xunit;

namespace CheckReportClient.Tests
{
    /// <summary>
    /// Работа с базой данных через ReportContext, как ее ведут окна программы
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        public DatabaseTests()
        {
            // Format N gives 32 hex digits, so each instance gets its own file in the temporary
            // folder.
            Settings.Location = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            // Файл и таблицы - как в MainWindow.CreateDatabase
            SQLiteConnection.CreateFile(Settings.Location);
            using (var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = Settings.Location }.ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand(connection))
                {
                    // Table names match EF's default pluralised entity names. The upper-case
                    // column names still match properties such as Filebin or DocType, because
                    // SQLite compares identifiers without regard to case. NOT NULL makes an insert
                    // with any of these properties null fail; only RESULT accepts null.
                    foreach (string sql in new[]
                    {
                        @"CREATE TABLE `Organizations` (`ID`	INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, `FULLNAME`	TEXT NOT NULL, `INN`	TEXT NOT NULL, `INS`	TEXT NOT NULL, `PFR`	TEXT NOT NULL);",
                        @"CREATE TABLE `Documents` (`ID`	INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, `ID_WORKFLOW`	TEXT NOT NULL, `FILEBIN`	BLOB NOT NULL, `DOCTYPE`	TEXT NOT NULL, `DOCNAME`	TEXT NOT NULL);",
                        @"CREATE TABLE `Packages` (	`ID`	INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, `GUID`	TEXT NOT NULL, `ID_SENDER`	TEXT NOT NULL, `NAME_SENDER`	TEXT NOT NULL, `DATE_SENDED`	TEXT NOT NULL, `STATUS`	TEXT NOT NULL, `RESULT`	TEXT);",
                        @"CREATE TABLE `ReceiveMessages` (`ID`	INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE, `GUID`	TEXT NOT NULL, `FILEBIN`	BLOB NOT NULL, `ID_TRANSACTION`	TEXT NOT NULL);"
                    })
                    {
                        command.CommandText = sql;
                        // AUTOINCREMENT lets SQLite assign ID, which EF reads back after each
                        // insert.
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        public void Dispose()
        {
            // Releases pooled connections that may still hold the file open, so File.Delete is not
            // blocked.
            SQLiteConnection.ClearAllPools();
            File.Delete(Settings.Location);
        }

        [Fact]
        public void OrganizationIsAddedChangedAndDeleted()
        {
            // Добавление - как OrgWindow.addOrgButton_Click
            var org = new Organization { FULLNAME = "ООО Ромашка", INN = "7701234567", INS = "087-001-000123", PFR = "087-001" };
            using (var context = new ReportContext())
            {
                context.Organizations.Add(org);
                // SaveChanges writes the generated key into org.ID, which the later contexts use
                // to find the row.
                context.SaveChanges();
            }
            // Изменение - как modifyOrgButton_Click
            using (var context = new ReportContext())
            {
                // Within one context both First calls return the same tracked object, so both
                // changes go into a single UPDATE.
                context.Organizations.First(x => x.ID == org.ID).INN = "7709876543";
                context.Organizations.First(x => x.ID == org.ID).FULLNAME = "ООО Лютик";
                context.SaveChanges();
            }
            using (var context = new ReportContext())
            {
                // Single throws if the update had added a row instead of changing one.
                var stored = context.Organizations.Single();
                Assert.Equal("ООО Лютик", stored.FULLNAME);
                Assert.Equal("7709876543", stored.INN);
                Assert.Equal("087-001-000123", stored.INS);
            }
            // Удаление отсоединенной записи - как buttonDelete_Click
            using (var context = new ReportContext())
            {
                // org is detached because its context was disposed. Setting Deleted attaches it
                // and issues a DELETE by key without loading it first.
                context.Entry(org).State = EntityState.Deleted;
                context.SaveChanges();
            }
            using (var context = new ReportContext())
                Assert.Empty(context.Organizations.ToList());
        }

        [Fact]
        public void SubmissionIsStoredAndReadBackByWorkflowAndSender()
        {
            // Removing the hyphens gives the same 32 hex digits as format N.
            string guid = Guid.NewGuid().ToString().Replace("-", "");
            // Includes a zero byte and 0xFF, so the BLOB column is checked byte for byte.
            byte[] bytes = { 0x3C, 0x61, 0x2F, 0x3E, 0x00, 0xFF };
            // Как buttonSendFiles_Click: документы и пакет с общим GUID
            using (var db = new ReportContext())
            {
                db.Documents.Add(new Document { ID_WORKFLOW = guid, Filebin = bytes, DocType = "СЗВ-М", DocName = "szvm.xml" });
                db.SaveChanges();
                // Belongs to another workflow and must be left out by the filter below.
                db.Documents.Add(new Document { ID_WORKFLOW = "другой", Filebin = new byte[] { 1 }, DocType = "ДСВ-3", DocName = "dsv.xml" });
                db.SaveChanges();
                // Two packages belong to sender 087-001-000123 and the third to another sender;
                // dates are plain text.
                db.Packages.Add(new Package { GUID = "ранний", ID_SENDER = "087-001-000123", NAME_SENDER = "ООО Ромашка", DATE_SENDED = "31.12.2025 10:00:00", STATUS = "Отправлено" });
                db.Packages.Add(new Package { GUID = guid, ID_SENDER = "087-001-000123", NAME_SENDER = "ООО Ромашка", DATE_SENDED = "01.02.2026 09:00:00", STATUS = "Не отправлено" });
                db.Packages.Add(new Package { GUID = "чужой", ID_SENDER = "087-002-000456", NAME_SENDER = "ООО Лютик", DATE_SENDED = "01.03.2026 09:00:00", STATUS = "Не отправлено" });
                db.SaveChanges();
            }
            using (var db = new ReportContext())
            {
                // Как DocWindow
                var docs = db.Documents.Where(x => x.ID_WORKFLOW == guid).ToList();
                Assert.Equal("szvm.xml", Assert.Single(docs).DocName);
                Assert.Equal(bytes, docs[0].Filebin);
                Assert.Equal("СЗВ-М", docs[0].DocType);
                // Как UpdatePackages: пакеты организации, новые первыми (дата - в русском формате)
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
                // The rows are loaded first because DateTime.Parse cannot become SQL. Under ru-RU
                // the text is read as day.month.year. As plain strings, one starting with 31 would
                // sort above one starting with 01 whatever the year, so only parsing puts the
                // newer package first.
                var packages = db.Packages.Where(x => x.ID_SENDER == "087-001-000123").ToList().OrderByDescending(x => DateTime.Parse(x.DATE_SENDED)).ToList();
                Assert.Equal(new[] { guid, "ранний" }, packages.Select(x => x.GUID));
                // RESULT was never set and the column allows null.
                Assert.Null(packages[0].RESULT);
                // Как SendWindow
                Assert.Equal(2, db.Packages.Where(x => x.STATUS == "Не отправлено").Count());
            }
        }

        [Fact]
        public void ReplyIsCountedByGuidAndTransaction()
        {
            // Как ReadResponse: ответ записывается, только если такого еще нет
            using (var db = new ReportContext())
            {
                db.ReceiveMessages.Add(new ReceiveMessage { GUID = "g1", FileBin = new byte[] { 0x50, 0x4B }, Id_Transaction = "подтверждениеПолучения" });
                db.SaveChanges();
            }
            using (var db = new ReportContext())
            {
                // The three queries show that a reply is found only by the pair of GUID and
                // transaction: the same GUID with another transaction gives 0, and so does another
                // GUID with the same transaction.
                Assert.Equal(1, db.ReceiveMessages.Where(x => x.GUID == "g1" && x.Id_Transaction == "подтверждениеПолучения").Count());
                Assert.Equal(0, db.ReceiveMessages.Where(x => x.GUID == "g1" && x.Id_Transaction == "протокол").Count());
                Assert.Equal(0, db.ReceiveMessages.Where(x => x.GUID == "g2" && x.Id_Transaction == "подтверждениеПолучения").Count());
                // Single by GUID alone works here because only one row exists.
                Assert.Equal(new byte[] { 0x50, 0x4B }, db.ReceiveMessages.Single(x => x.GUID == "g1").FileBin);
            }
        }
    }
}
