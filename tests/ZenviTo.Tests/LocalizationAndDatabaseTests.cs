/*
 * Checks three parts of the program on their own. The filter-menu text lookup returns resource
 * strings, or null for keys it does not know. An equipment row makes a full insert, read, update
 * and delete round trip through the SQLite helper. The alarm table holds a text for every value of
 * four error enums.
 */
using System;
using System.Linq;
using Xunit;
using ZenviTo.CNCs;
using ZenviTo.Comm;
using ZenviTo.Models;

namespace ZenviTo.Tests
{
    public class LocalizationAndDatabaseTests
    {
        [Fact]
        public void FilterMenuTextsComeFromTheResourceAndUnknownKeysFallBack()
        {
            var manager = new CustomLocalizationManager();
            Assert.Equal("全選", manager.GetStringOverride("GridViewFilterSelectAll"));
            Assert.Equal("清除篩選", manager.GetStringOverride("CardViewClearFilter"));
            Assert.Null(manager.GetStringOverride("NoSuchKey"));
        }

        [Fact]
        public void EquipmentRowIsInsertedReadUpdatedAndDeleted()
        {
            var db = TestHelpers.FreshDatabase();
            var row = new EquipmentTable() { MachName = "M1", IP = "127.0.0.1", Port = 683, Model = 5 };
            // InsertObject returns a nullable key, and .Value makes the test throw if none came
            // back. The key is stored on the row so that Update and Delete below address the same
            // record.
            row.ID = db.InsertObject(row).Value;
            Assert.True(row.ID > 0);
            Assert.Equal("M1", db.GetALL<EquipmentTable>().Single().MachName);

            row.MachName = "M2";
            db.Update(row);
            var read = db.GetALL<EquipmentTable>().Single();
            // Comparing two object arrays checks every column in one assertion and shows all
            // values when it fails.
            Assert.Equal(new object[] { row.ID, "M2", "127.0.0.1", 683, 5 }, new object[] { read.ID, read.MachName, read.IP, read.Port, read.Model });

            db.Delete(row);
            Assert.Empty(db.GetALL<EquipmentTable>());
        }

        [Fact]
        public void EveryErrorCodeHasAText()
        {
            var alarm = new MelvirixAlarm();
            Assert.Equal("成功", alarm.RetrunCode[0.ToString("X4")]);
            // Keys are four-digit uppercase hex. The unchecked cast turns enum values above
            // int.MaxValue into their two's-complement bits instead of throwing.
            Assert.Equal("COPY_NOFILE", alarm.RetrunCode[unchecked((int)FILE.COPY_NOFILE).ToString("X4")]);
            // Convert.ToUInt32 reads each enum value whatever its underlying type, and the
            // unchecked int cast then gives the same key form as above.
            foreach (var type in new[] { typeof(COMM), typeof(FILE), typeof(EZ_ERR), typeof(OPE_ERR) })
                foreach (var value in Enum.GetValues(type))
                    Assert.True(alarm.RetrunCode.ContainsKey(unchecked((int)Convert.ToUInt32(value)).ToString("X4")));
        }
    }
}
