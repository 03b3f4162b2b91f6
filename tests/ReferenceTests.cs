/*
 * Tests assembly-to-part references and SEM/SDD related parts through service commands, working
 * with component paths and IDs. Id turns a path into its ID through CheckExisting4WCF, and most
 * commands are then called with those IDs. Refer registers a reference and NumberReferenced reads
 * the Components counter. Paths sorts returned components by path so assertions do not depend on
 * the service's order. Each test builds its own folders and parts under unique names first.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J8 参照 (組立→使用部品) と関連部品 (SEM⇔SDD) の登録と読み出し (サービスのコマンド操作経由)
    /// </summary>
    public class ReferenceTests
    {
        /// <summary>部品のIDを返す (CheckExisting4WCF コマンド)。</summary>
        internal static string Id(string path)
        {
            // The key is given a path and no ID; the returned key's Handle is the component ID.
            return ((IEntityKey)Vsdd.Call("CheckExisting4WCF", "Component", new EntityKey(null, path))).Handle;
        }

        private static string[] Paths(IEnumerable<Component> components)
        {
            // A null list becomes an empty array, so callers can use Assert.Empty for "no result"
            // whether the service returns null or an empty list.
            return components == null ? new string[0] : components.Select(c => c.Path).OrderBy(p => p).ToArray();
        }

        /// <summary>組立から部品への参照を登録する (RegistComponentReference コマンド)。</summary>
        private static void Refer(string assy, string part, int count)
        {
            Vsdd.Call("RegistComponentReference", Id(assy), Id(part), count);
        }

        /// <summary>部品の被参照数 (Components.NumberReferenced)</summary>
        private static string NumberReferenced(string path)
        {
            // The query returns one string per row, and a component ID matches at most one row, so
            // [0] is the count.
            return ((List<string>)Vsdd.Call("GetDBRecordByQueryForTest", "SELECT NumberReferenced FROM Components WHERE ComponentID = @id",
                new Dictionary<string, object> { { "@id", Id(path) } }))[0];
        }

        [Fact]
        public void AssemblyReferencesAndRelatedPartsReadBack()
        {
            string f = Vsdd.NewName("ref");
            Vsdd.CreateFolder("", f);
            string assy = Vsdd.CreateComponent(f, "top", "ASSY");
            string sem = Vsdd.CreateComponent(f, "p1", "SEM");
            // sem and sdd share title "p1" in the same folder, which is what later places them in
            // one single line.
            string sdd = Vsdd.CreateComponent(f, "p1", "SDD");
            string other = Vsdd.CreateComponent(f, "p2", "SEM");
            Refer(assy, sem, 2);
            Refer(assy, other, 1);
            Vsdd.Call("UpdateRelatedComponent", sem, sdd);

            var referred = (IDictionary<string, IList<Component>>)Vsdd.Call("GetReferredComponentsFromComponentPaths", new List<string> { assy, sem });
            // The result is keyed by the requested paths. The assembly lists both children, sorted
            // by Paths.
            Assert.Equal(new[] { sem, other }, Paths(referred[assy]));
            // A part with no children still has an entry, empty or null.
            Assert.Empty(Paths(referred[sem]));

            var related = (Dictionary<string, string>)Vsdd.Call("GetRelatedComponentPaths", sem);
            Assert.Equal(new Dictionary<string, string> { { sem, sdd } }, related);
            // The relation can be read from the SEM side.
            Assert.Equal(new[] { sdd }, Paths((IList<Component>)Vsdd.Call("LoadRelatedComponentsById", Id(sem))));
            // SDD 側からも関連の SEM が引ける
            Assert.Equal(new[] { sem }, Paths((IList<Component>)Vsdd.Call("LoadRelatedComponentsById", Id(sdd))));
            // A part with no relation gives null, not an empty list.
            Assert.Null(Vsdd.Call("LoadRelatedComponentsById", Id(other)));

            // 単品の一列: 同じフォルダ・同じ名前の SEM, SDD の順
            Assert.Equal(new[] { sem, sdd }, ((IList<Component>)Vsdd.Call("GetComponentsInSingleLine", Id(sdd))).Select(c => c.Path));
        }

        [Fact]
        public void ReferenceCountsFollowRegisterUpdateAndDelete()
        {
            string f = Vsdd.NewName("cnt");
            Vsdd.CreateFolder("", f);
            string a1 = Vsdd.CreateComponent(f, "a1", "ASSY"), a2 = Vsdd.CreateComponent(f, "a2", "ASSY");
            string part = Vsdd.CreateComponent(f, "p", "SEM");
            Refer(a1, part, 2);
            Refer(a2, part, 1);
            // The count is 2 because two assemblies refer to the part; the quantities 2 and 1 are
            // not added together.
            Assert.Equal("2", NumberReferenced(part));

            // 同じ組立・部品の二重登録は主キー違反
            Assert.ThrowsAny<FaultException>(() => Refer(a1, part, 1));

            Vsdd.Call("UpdateComponentReference", Id(a1), Id(part), 5);
            // The ID comes before the null argument; the children carry their paths and
            // quantities.
            var info = (vSDDComponentReferenceInfo)Vsdd.Call("LoadComponentReference", Id(a1), null, true);
            Assert.Equal(part, info.ChildComponents.Single().Path);
            Assert.Equal(5, info.ChildComponents.Single().Number);
            // 登録の無い組み合わせの更新はエラー
            Assert.ThrowsAny<FaultException>(() => Vsdd.Call("UpdateComponentReference", Id(a1), Id(a2), 1));

            Vsdd.Call("DeleteComponentReference", Id(a1), Id(part));
            Assert.Equal("1", NumberReferenced(part));
            info = (vSDDComponentReferenceInfo)Vsdd.Call("LoadComponentReference", Id(a1), null, true);
            // After the only child reference is removed, ChildComponents is null rather than
            // empty.
            Assert.Null(info.ChildComponents);
            // Called with the assembly ID alone, this removes the references of a2, and the
            // counter drops from 1 to 0.
            Vsdd.Call("DeleteComponentReference", Id(a2));
            Assert.Equal("0", NumberReferenced(part));

            // 組立の付け替え: 参照は数ごと新しい組立に移る
            Refer(a1, part, 3);
            // A third string argument is an assembly ID, so this overload moves the reference from
            // a1 to a2 instead of setting a quantity.
            Vsdd.Call("UpdateComponentReference", Id(a1), Id(part), Id(a2));
            Assert.Equal(3, ((vSDDComponentReferenceInfo)Vsdd.Call("LoadComponentReference", Id(a2), null, true)).ChildComponents.Single().Number);
        }

        [Fact]
        public void ReferredComponentsInFolderBySameOrOtherFolders()
        {
            string a = Vsdd.NewName("fa"), b = Vsdd.NewName("fb");
            Vsdd.CreateFolder("", a);
            Vsdd.CreateFolder("", b);
            Vsdd.CreateFolder(b, "sub");
            string assyA = Vsdd.CreateComponent(a, "x", "ASSY"), assyB = Vsdd.CreateComponent(b, "y", "ASSY");
            string fromOther = Vsdd.CreateComponent(b, "p1", "SEM");
            string fromSame = Vsdd.CreateComponent(b, "p2", "SEM");
            string inSub = Vsdd.CreateComponent(b + @"\sub", "p3", "SEM");
            Vsdd.CreateComponent(b, "unused", "SEM");
            Refer(assyA, fromOther, 1);
            Refer(assyB, fromSame, 1);
            Refer(assyA, inSub, 1);

            var key = new EntityKey(null, b);
            // With flags (false, true), fromOther (referred from folder a) and fromSame (referred
            // by assyB in b) are found. inSub sits in a subfolder and is left out, and "unused"
            // has no reference.
            Assert.Equal(new[] { fromOther, fromSame }, Paths((IList<Component>)Vsdd.Call("GetReferredComponentsInFolder", key, false, true)));
            // 同じフォルダ以下からの参照は数えない
            Assert.Equal(new[] { fromOther }, Paths((IList<Component>)Vsdd.Call("GetReferredComponentsInFolder", key, false, false)));
            // The first flag true takes in subfolders, so inSub is added. fromSame is still left
            // out because the second flag is false.
            Assert.Equal(new[] { fromOther, inSub }, Paths((IList<Component>)Vsdd.Call("GetReferredComponentsInFolder", key, true, false, true)));
            // A folder that does not exist faults. Assert.Throws needs exactly FaultException, not
            // a subtype.
            Assert.Throws<FaultException>(() => Vsdd.Call("GetReferredComponentsInFolder", new EntityKey(null, Vsdd.NewName("none")), true, true));
        }

        [Fact]
        public void SingleLineAndSubComponentsOfRelatedParts()
        {
            string f = Vsdd.NewName("line");
            Vsdd.CreateFolder("", f);
            string sdd = Vsdd.CreateComponent(f, "w", "SDD");
            string sm = Vsdd.CreateComponent(f, "w", "SM");
            string sem = Vsdd.CreateComponent(f, "w", "SEM");
            string assy = Vsdd.CreateComponent(f, "w", "ASSY");
            Vsdd.CreateComponent(f, "v", "SEM");

            // 種類の優先順 (SEM, SM, SDD)。一列に並ばない種類は自分だけ
            Assert.Equal(new[] { sem, sm, sdd }, ((IList<Component>)Vsdd.Call("GetComponentsInSingleLine", Id(sm))).Select(c => c.Path));
            Assert.Equal(new[] { assy }, ((IList<Component>)Vsdd.Call("GetComponentsInSingleLine", Id(assy))).Select(c => c.Path));
            // The folder/title overload gives the same line without needing a component ID.
            Assert.Equal(new[] { sem, sm, sdd }, ((IList<Component>)Vsdd.Call("GetComponentsInSingleLine", f, "w")).Select(c => c.Path));
            // An unknown folder gives an empty list, not a fault.
            Assert.Empty((IList<Component>)Vsdd.Call("GetComponentsInSingleLine", Vsdd.NewName("none"), "w"));

            // 組立の子部品の関連部品 (子を含む関連読み出し)
            Vsdd.Call("CreateComponent", new EntityKey(Id(assy), null), "c", "SEM", "", "");
            string childSdd = Vsdd.CreateComponent(f, "c", "SDD");
            Vsdd.Call("UpdateRelatedComponent", assy + @"\c.SEM", childSdd);
            // The assembly itself has no relation, so childSdd is found only through its child.
            Assert.Equal(new[] { childSdd }, Paths((IList<Component>)Vsdd.Call("LoadRelatedComponentsByIdwithSub", Id(assy))));
        }

        [Fact]
        public void RelatingAnSddToAnotherPartReleasesTheFirst()
        {
            string f = Vsdd.NewName("rel");
            Vsdd.CreateFolder("", f);
            string sem1 = Vsdd.CreateComponent(f, "a", "SEM"), sem2 = Vsdd.CreateComponent(f, "b", "SEM");
            string sdd = Vsdd.CreateComponent(f, "a", "SDD");
            Vsdd.Call("UpdateRelatedComponent", sem1, sdd);
            // An SDD relates to one part at a time, so relating it to sem2 drops the sem1
            // relation.
            Vsdd.Call("UpdateRelatedComponent", sem2, sdd);
            Assert.Empty((Dictionary<string, string>)Vsdd.Call("GetRelatedComponentPaths", sem1));
            Assert.Equal(sdd, ((Dictionary<string, string>)Vsdd.Call("GetRelatedComponentPaths", sem2))[sem2]);

            // 見つからないパスでは何もしない
            Vsdd.Call("UpdateRelatedComponent", sem1, f + @"\none.SDD");
            Assert.Empty((Dictionary<string, string>)Vsdd.Call("GetRelatedComponentPaths", sem1));

            // The relation is released from the SDD side, which also clears it as seen from sem2.
            Vsdd.Call("ReleaseRelatedComponentByTypeSDD", sdd);
            Assert.Empty((Dictionary<string, string>)Vsdd.Call("GetRelatedComponentPaths", sem2));
        }
    }
}
