/*
 * Drives the attribute and attribute-schema commands through the service and checks the results
 * both through the service's own load commands and through raw SQL on the Schemas, Attributes and
 * Components tables. Most tests first make a uniquely named folder and component, so their rows do
 * not collide with those of other tests. No command creates schema rows, so AddSchema and Execute
 * write them straight into the database. AllSchemasAndAttributesDeleted wipes data that the other
 * tests depend on, so it snapshots both tables and restores them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.Components.Persistences;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J9 属性 (登録・更新・削除・値の一覧・マシン名) と J10 属性スキーマ (名前・種類・削除) (サービスのコマンド操作経由)
    /// </summary>
    public class AttributeTests
    {
        /// <summary>
        /// These are the names stored in the SchemaName column, while the tests pass the attribute
        /// commands the short object type, such as "Component" or "Folder".
        /// </summary>
        private const string ComponentSchema = "Fenvilin.VSDD.Components.Component";
        private const string FolderSchema = "Fenvilin.VSDD.Components.Folder";

        private static IDictionary<string, string> Load(string path, string objectType)
        {
            return (IDictionary<string, string>)Vsdd.Call("LoadAttributes", new EntityKey(null, path), objectType);
        }

        private static void Create(string path, string objectType, string name, string value)
        {
            Vsdd.Call("CreateAttribute", new EntityKey(null, path), objectType, name, value);
        }

        /// <summary>
        /// The object type is always "Component". The returned flag is false when the named
        /// attribute is not registered on the object, as the tests below check.
        /// </summary>
        private static bool Update(string path, string name, string value)
        {
            return (bool)Vsdd.Call("UpdateAttribute", new EntityKey(null, path), "Component", name, value);
        }

        /// <summary>SQL を実行して結果の各行を "列,列" で返す (GetDBRecordByQueryForTest コマンド)。</summary>
        private static List<string> Query(string sql)
        {
            return (List<string>)Vsdd.Call("GetDBRecordByQueryForTest", sql, new Dictionary<string, object>());
        }

        /// <summary>
        /// スキーマ表の行はインストール時に登録されるもので、登録するコマンドは無い。テストの準備として直接書き込む。
        /// </summary>
        private static void Execute(params string[] statements)
        {
            // This opens its own database connection, apart from the service's, to write rows that
            // no command can create.
            DBManager db = new DBManager(1, typeof(DBManager).Assembly);
            db.Connection();
            try
            {
                var accessor = (DbAccessorBase)db.GetServerHandlingSchemas().Accessor;
                foreach (string sql in statements)
                {
                    // Every statement goes through the accessor's Insert method, including the
                    // DELETE statements used when restoring.
                    accessor.Insert(sql);
                }
                // Commit runs only after every statement has gone through, so a failing statement
                // leaves the earlier ones uncommitted.
                db.Commit();
            }
            finally
            {
                // Disconnecting in finally releases the connection even when a statement throws.
                db.DisConnection();
            }
        }

        /// <summary>未使用の属性番号でスキーマ行を登録し、番号を返す。</summary>
        private static int AddSchema(string schemaName, string attributeName)
        {
            // The next number is the current maximum plus one, so a maximum of 41 gives 42. The
            // first row of the result holds that single value.
            int no = int.Parse(Query("SELECT MAX(SchemaAttributeNo) FROM Schemas")[0]) + 1;
            Execute(string.Format("INSERT INTO Schemas VALUES ({0}, '{1}', '{2}')", no, schemaName, attributeName));
            return no;
        }

        private static IList<string> SchemaNames(string schemaName)
        {
            return (IList<string>)Vsdd.Call("LoadSchemaNames", schemaName);
        }

        [Fact]
        public void ComponentAttributesCreatedUpdatedAndListed()
        {
            string f = Vsdd.NewName("attr"), material = Vsdd.NewName("SPCC"), machine = Vsdd.NewName("EML");
            Vsdd.CreateFolder("", f);
            string part = Vsdd.CreateComponent(f, "p", "SEM");
            Create(part, "Component", "Material", material);
            Create(part, "Component", "MachineName", machine);
            // Quantity appears without being created, because the service supplies 1 as the
            // default for a SEM part.
            Assert.Equal(new Dictionary<string, string> { { "Material", material }, { "MachineName", machine }, { "Quantity", "1" } }, Load(part, "Component"));

            string changed = material + "-2";
            Assert.True(Update(part, "Material", changed));
            Assert.Equal(changed, Load(part, "Component")["Material"]);
            // 部品表の同名の列にも写される
            Assert.Equal(new List<string> { changed }, Query("SELECT Material FROM Components WHERE ComponentID = '" + ReferenceTests.Id(part) + "'"));

            // Only the current value is listed. The old material name was unique to this part, so
            // its absence shows that the update replaced the value.
            var materials = (IList<string>)Vsdd.Call("GetAllAttributeValue", "Component", "Material");
            Assert.Contains(changed, materials);
            Assert.DoesNotContain(material, materials);
            Assert.Contains(machine, (IList<string>)Vsdd.Call("GetAllMachineNameValue", "Component", "MachineName"));
        }

        [Fact]
        public void EmptyValueDeletesAndUnknownNamesAreRefused()
        {
            string f = Vsdd.NewName("attr");
            Vsdd.CreateFolder("", f);
            string part = Vsdd.CreateComponent(f, "p", "SEM"), assy = Vsdd.CreateComponent(f, "a", "ASSY");

            // 登録の無い属性は更新しない
            Assert.False(Update(part, "Thickness", "1.6"));
            Create(part, "Component", "Thickness", "1.6");
            // Creating Quantity explicitly replaces the default 1.
            Create(part, "Component", "Quantity", "4");
            Assert.Equal("4", Load(part, "Component")["Quantity"]);

            // 値が空なら属性を削除する
            Assert.True(Update(part, "Thickness", ""));
            // The empty-value update has already removed Thickness, so the null update finds
            // nothing registered and returns false.
            Assert.False(Update(part, "Thickness", null));
            Assert.Equal(new Dictionary<string, string> { { "Quantity", "4" } }, Load(part, "Component"));
            // 数量の既定値 1 は SEM/SM/NONSM だけ
            Assert.Empty(Load(assy, "Component"));

            // スキーマに無い属性名は登録できない
            var error = Assert.ThrowsAny<FaultException>(() => Create(part, "Component", "NoSuchAttribute", "x"));
            // The fault message names the refused attribute.
            Assert.Contains("NoSuchAttribute", error.Message);
            // An object type with no schema is refused both when creating an attribute and when
            // listing values.
            Assert.ThrowsAny<FaultException>(() => Create(part, "Sheet", "Material", "x"));
            Assert.ThrowsAny<FaultException>(() => Vsdd.Call("GetAllAttributeValue", "Sheet", "Material"));
        }

        [Fact]
        public void MachineNamesFromAttributesAreListedForParts()
        {
            string f = Vsdd.NewName("mc"), machine = Vsdd.NewName("HG");
            Vsdd.CreateFolder("", f);
            Create(Vsdd.CreateComponent(f, "p", "SEM"), "Component", "MachineName", machine);

            // Filter values 0 and 3 include machine names taken from attributes, while 2 does not,
            // as checked below.
            Assert.Contains(machine, (IList<string>)Vsdd.Call("GetAllMachineNameValue", 0));
            Assert.Contains(machine, (IList<string>)Vsdd.Call("GetAllMachineNameValue", 3));
            // 組立だけの一覧には加工情報のマシン名のみ
            Assert.DoesNotContain(machine, (IList<string>)Vsdd.Call("GetAllMachineNameValue", 2));
            // 属性名が MachineName 以外なら空
            Assert.Empty((IList<string>)Vsdd.Call("GetAllMachineNameValue", "Component", "Material"));
        }

        [Fact]
        public void SchemaNameDeletedWithItsAttributes()
        {
            string f = Vsdd.NewName("sch"), name = Vsdd.NewName("note");
            Vsdd.CreateFolder("", f);
            // The schema row must be inserted directly, because no command registers one.
            int no = AddSchema(FolderSchema, name);
            Assert.Contains(FolderSchema, (IList<string>)Vsdd.Call("LoadSchemaTypes"));
            Assert.Contains(name, SchemaNames(FolderSchema));

            Create(f, "Folder", name, "memo");
            Assert.Equal("memo", Load(f, "Folder")[name]);

            Vsdd.Call("DeleteSchemaName", FolderSchema, name);
            Assert.DoesNotContain(name, SchemaNames(FolderSchema));
            // Other names in the folder schema, such as deletePath, must survive the deletion of
            // one name.
            Assert.Contains("deletePath", SchemaNames(FolderSchema));
            // Attribute rows are tied to the schema by their attribute number, so none remain for
            // the deleted name.
            Assert.Empty(Query("SELECT OwnerID FROM Attributes WHERE SchemaAttributeNo = " + no));
            Assert.Empty(Load(f, "Folder"));
        }

        [Fact]
        public void WholeSchemaDeletedWithItsAttributes()
        {
            // A unique schema name keeps this schema's rows apart from the installed ones.
            string schema = Vsdd.NewName("Fenvilin.VSDD.Tests.S");
            int a = AddSchema(schema, "A"), b = AddSchema(schema, "B");
            // 属性行 (CreateAttribute が書く形) を同じスキーマと別のスキーマ (部品の Material = 2) に付ける
            Execute(string.Format("INSERT INTO Attributes VALUES ('{0}', {1}, 'x')", schema, a),
                    string.Format("INSERT INTO Attributes VALUES ('{0}', {1}, 'y')", schema, b),
                    string.Format("INSERT INTO Attributes VALUES ('{0}', 2, 'z')", schema));
            // The names come back in A, B order.
            Assert.Equal(new[] { "A", "B" }, SchemaNames(schema));

            Vsdd.Call("DeleteSchema", schema);
            Assert.DoesNotContain(schema, (IList<string>)Vsdd.Call("LoadSchemaTypes"));
            Assert.Empty(SchemaNames(schema));
            // The rows numbered a and b are removed, but the row carrying 2 stays, although all
            // three rows have the same owner. Deletion therefore follows the schema's attribute
            // numbers, not the OwnerID.
            Assert.Equal(new List<string> { "2" }, Query("SELECT SchemaAttributeNo FROM Attributes WHERE OwnerID = '" + schema + "'"));
            // The component schema's Material entry is untouched.
            Assert.Contains("Material", SchemaNames(ComponentSchema));
        }

        [Fact]
        public void AllSchemasAndAttributesDeleted()
        {
            string f = Vsdd.NewName("all");
            Vsdd.CreateFolder("", f);
            Create(Vsdd.CreateComponent(f, "p", "SEM"), "Component", "Material", "SS400");
            // Both tables are captured before the wipe, so that the finally block can rebuild
            // them.
            List<string> schemas = Query("SELECT SchemaAttributeNo, SchemaName, AttributeName FROM Schemas");
            List<string> attributes = Query("SELECT OwnerID, SchemaAttributeNo, AttributeValue FROM Attributes");
            try
            {
                Vsdd.Call("DeleteAllSchemas");
                Assert.Empty((IList<string>)Vsdd.Call("LoadSchemaTypes"));
                Assert.Empty(Query("SELECT OwnerID FROM Attributes"));
            }
            finally
            {
                // 他のテストのためにスキーマと属性を戻す
                var restore = new List<string> { "DELETE FROM Schemas", "DELETE FROM Attributes" };
                foreach (string row in schemas)
                {
                    // Schema rows are split on every comma, so this restore relies on schema and
                    // attribute names containing no comma.
                    string[] v = row.Split(',');
                    restore.Add(string.Format("INSERT INTO Schemas VALUES ({0}, '{1}', '{2}')", v[0], v[1], v[2]));
                }
                foreach (string row in attributes)
                {
                    // Splitting into at most three parts keeps a value that contains commas whole:
                    // "p1,2,a,b" gives "p1", "2" and "a,b". Single quotes are then doubled for the
                    // SQL literal.
                    string[] v = row.Split(new[] { ',' }, 3);
                    restore.Add(string.Format("INSERT INTO Attributes VALUES ('{0}', {1}, '{2}')", v[0], v[1], v[2].Replace("'", "''")));
                }
                Execute(restore.ToArray());
            }
            // This checks that the restore brought back the installed component schema.
            Assert.Contains("Material", SchemaNames(ComponentSchema));
        }
    }
}
