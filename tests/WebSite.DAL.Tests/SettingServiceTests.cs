/*
 * Checks SettingService's colour scales against a database rebuilt for each test: the constructor
 * seeds five setting_color rows forming three scales keyed by type_name1 and type_name2, and each
 * test reads or changes them through the service. Rows hold colours as decimal components such as
 * 0,228,0, while GetColor shows HTML hex, so the tests compare both forms.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace WebSite.DAL.Tests
{
    public class SettingServiceTests : DbTest
    {
        private readonly SettingService _service = new SettingService();

        /// <summary>
        /// Runs after DbTest has rebuilt the schema, so every test starts from exactly these rows;
        /// neighbouring ranges share an endpoint, as 50 and 100 do.
        /// </summary>
        public SettingServiceTests()
        {
            const string columns = "type_name1,type_name2,label_text,min_value,max_value,rgb";
            Insert("setting_color", columns, "空气质量", "AQI等级", "优", 0, 50, "0,228,0");
            Insert("setting_color", columns, "空气质量", "AQI等级", "良", 50, 100, "255,255,0");
            Insert("setting_color", columns, "空气质量", "AQI等级", "污染", 100, 10000, "126,0,35");
            Insert("setting_color", columns, "气象", "气温", "冷", -50, 0, "0,0,255");
            Insert("setting_color", columns, "气象", "降水", "小雨", 0, 10, "166,242,143");
        }

        /// <summary>
        /// One scale as an indexable array; the assertions expect the rows in ascending min_value
        /// order.
        /// </summary>
        private DataRow[] Scale(string type1, string type2)
        {
            return _service.GetColor(type1, type2).Rows.Cast<DataRow>().ToArray();
        }

        [Fact]
        public void GetColorTypeListsTheScalesOfEachType()
        {
            // Each type_name2 appears once under its type_name1, though AQI等级 has three rows.
            Assert.Equal("[{\"空气质量\":[\"AQI等级\"]},{\"气象\":[\"气温\",\"降水\"]}]", _service.GetColorType());
        }

        [Fact]
        public void GetColorGivesTheScaleWithHtmlColours()
        {
            // Each component becomes two upper-case hex digits: 0,228,0 gives #00E400 because 228
            // is E4.
            Assert.Equal(new object[] { "#00E400", "#FFFF00", "#7E0023" }, Scale("空气质量", "AQI等级").Select(r => r["rgb"]));
        }

        [Fact]
        public void DeleteColorRemovesOnlyThatScale()
        {
            Assert.True(_service.DeleteColor("气象", "气温"));
            Assert.Empty(Scale("气象", "气温"));
            // Other scales of the same type_name1 must survive the delete.
            Assert.Single(Scale("气象", "降水"));
        }

        [Fact]
        public void SaveColorStoresThePageObjectsAsRgb()
        {
            // Entries come as JSON objects joined by commas without brackets, numbers as text and
            // colours in page hex form.
            Assert.True(_service.SaveColor("气象", "风等级",
                "{\"label_text\":\"1级\",\"min_value\":\"0\",\"max_value\":\"1.5\",\"rgb\":\"#8f8f8f\"},{\"label_text\":\"2级\",\"min_value\":\"1.5\",\"max_value\":\"3\",\"rgb\":\"#0000ff\"}"));
            // Read straight from the table to see the stored form: numbers as doubles and #8f8f8f
            // as 143,143,143.
            var rows = Select("select label_text,min_value,max_value,rgb from setting_color where type_name2=@p0 order by min_value", "风等级").Rows;
            Assert.Equal(new object[] { "1级", 0.0, 1.5, "143,143,143" }, rows[0].ItemArray);
            Assert.Equal(new object[] { "2级", 1.5, 3.0, "0,0,255" }, rows[1].ItemArray);
            // An empty entry list is refused with false.
            Assert.False(_service.SaveColor("气象", "风等级", ""));
        }

        [Fact]
        public void EditColorChangesTheEntriesByRecordId()
        {
            var rows = Scale("空气质量", "AQI等级");
            // Only the first row's record_id is sent, so only that row may change.
            Assert.True(_service.EditColor("{\"record_id\":\"" + rows[0]["record_id"] + "\",\"label_text\":\"优秀\",\"min_value\":\"0\",\"max_value\":\"60\",\"rgb\":\"#00ff00\"}"));
            var edited = Scale("空气质量", "AQI等级");
            // Read back through GetColor, the stored #00ff00 comes out upper-cased.
            Assert.Equal(new object[] { rows[0]["record_id"], "优秀", 0.0, 60.0, "#00FF00" }, edited[0].ItemArray);
            Assert.Equal(rows[1].ItemArray, edited[1].ItemArray);
        }

        [Fact]
        public void GetColorOfAValueTakesTheRangeAboveItsMinimumUpToItsMaximum()
        {
            DataTable dt = Utilities.GetRgbTable("pm25_1h_aqi");
            Assert.Equal(3, dt.Rows.Count);
            // A range takes values above its minimum up to and including its maximum: 50 falls in
            // 0–50, 50.5 in 50–100, 1000 in 100–10000, and 0 in none.
            Assert.Equal("#00E400", Utilities.GetColor(dt, 50));
            Assert.Equal("#FFFF00", Utilities.GetColor(dt, 50.5));
            Assert.Equal("126,0,35", Utilities.GetRgb(dt, 1000));
            // below every range, and the missing-value markers inside a range, are white
            Assert.Equal("255,255,255", Utilities.GetRgb(dt, 0));
            Assert.Equal("255,255,255", Utilities.GetRgb(dt, 999));
            Assert.Equal("255,255,255", Utilities.GetRgb(dt, 9999));
            // tem_avg finds the 气温 scale, where -3 lies in -50–0.
            Assert.Equal("#0000FF", Utilities.GetColor(Utilities.GetRgbTable("tem_avg"), -3));
        }
    }
}
