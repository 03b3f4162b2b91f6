/*
 * Tests instance, machine and layout queries by building parts with SearchData and calling service
 * commands by name through Vsdd.Call. Each command returns a plain object, which the tests cast to
 * the collection type that the command gives back. Each test makes its own folder, so its asserts
 * only concern the parts created there. The one exception is the layout list, which takes no
 * folder and is therefore checked for one unique layout name.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J24 プロセスインスタンス・設備・レイアウト: 部品のインスタンス名、インスタンス一覧、設備名・レイアウト名の一覧 (サービスのコマンド操作経由)
    /// </summary>
    public class ProcessInstanceTests
    {
        [Fact]
        public void InstancesRegisteredForAPartAreListed()
        {
            string folder = SearchData.Folder();
            string id = SearchData.Part(folder, "part", "SEM", "BEND1", "Bending", "HG1003", "P1");
            SearchData.AddProgram(id, "BEND2", "Bending", "HG2204", "P2");
            // The list commands take the public id, which is the first 32 characters of the id
            // returned for the part. GetMachineNameList is called later with both the full id and
            // this shortened form.
            string publicId = id.Substring(0, 32);

            // Results are keyed by public id and the instance order is not fixed, so the names are
            // sorted before they are compared.
            var names = (Dictionary<string, List<string>>)Vsdd.Call("GetInstanceNameList", new List<string> { publicId });
            Assert.Equal(new[] { "BEND1", "BEND2" }, names[publicId].OrderBy(name => name));
            var instances = (List<IDictionary<string, string>>)Vsdd.Call("GetProcessInstanceList", folder + @"\part.SEM");
            Assert.Equal(new[] { "BEND1", "BEND2" }, instances.Select(instance => instance["InstanceName"]).OrderBy(name => name));
            // LineCount comes back as a string, so the test compares it with "0" and not with a
            // number.
            Assert.All(instances, instance => Assert.Equal("0", instance["LineCount"]));
        }

        [Fact]
        public void InstanceNameOfAPartComesFromItsBendingProcess()
        {
            string folder = SearchData.Folder();
            string bend = SearchData.Part(folder, "bend", "SEM", "B1", "Bending", "HG1003", "P1");
            string blank = SearchData.Part(folder, "blank", "SEM", "DEFAULT", "Blanking", "EM2510", "P2");
            string bare = SearchData.Id(Vsdd.CreateComponent(folder, "bare", "SEM"));

            // GetInstanceNameListOfParts returns a key for every requested part. The Bending part
            // maps to its instance name, B1, while the Blanking part (instance DEFAULT) maps to an
            // empty string instead of being left out.
            var ofParts = (Dictionary<string, string>)Vsdd.Call("GetInstanceNameListOfParts", new List<string> { bend.Substring(0, 32), blank.Substring(0, 32) });
            Assert.Equal("B1", ofParts[bend.Substring(0, 32)]);
            Assert.Equal("", ofParts[blank.Substring(0, 32)]);
            Assert.Equal("B1", Vsdd.Call("GetInstanceNameOfPart", bend.Substring(0, 32)));
            // Passing the full id, or an empty id, also gives an empty string and never null.
            Assert.Equal("", Vsdd.Call("GetInstanceNameOfPart", blank));
            Assert.Equal("", Vsdd.Call("GetInstanceNameOfPart", ""));
            // インスタンスの無い部品は空、部品ID が無ければ null
            Assert.Empty(((Dictionary<string, List<string>>)Vsdd.Call("GetInstanceNameList", new List<string> { bare.Substring(0, 32) }))[bare.Substring(0, 32)]);
            Assert.Null(Vsdd.Call("GetInstanceNameList", new List<string> { "" }));
        }

        [Fact]
        public void MachineNamesFollowTheMachineTypeAndLayoutsAreCollected()
        {
            string folder = SearchData.Folder(), layout = Vsdd.NewName("LAY");
            // The ProcessType value decides which machine type a program counts for. Punching and
            // Laser are both Blanking processes, yet they fall under BlankingPunch and
            // BlankingLaser respectively.
            string id = SearchData.Part(folder, "part", "SEM", "DEFAULT", "Blanking", "EM2510", "P1",
                vals: new Dictionary<string, string> { { "ProcessType", "Punching" } }, layout: layout);
            SearchData.AddProgram(id, "DEFAULT", "Blanking", "LC3015", "P2", vals: new Dictionary<string, string> { { "ProcessType", "Laser" } });
            SearchData.AddProgram(id, "B1", "Bending", "HG1003", "P3", vals: new Dictionary<string, string> { { "ProcessType", "Bending" } });
            // The robot program has an empty instance name and passes an extra positional "1"
            // before its values, unlike the other programs.
            SearchData.AddProgram(id, "", "Bending", "HG-R", "P4", "1", new Dictionary<string, string> { { "ProcessType", "RobotBending" } });

            // Each machine type returns only the machine of its own program, as a one-element
            // sequence that is compared with an array.
            Assert.Equal(new[] { "EM2510" }, Vsdd.Call("GetMachineNameList", id, "BlankingPunch"));
            Assert.Equal(new[] { "LC3015" }, Vsdd.Call("GetMachineNameList", id, "BlankingLaser"));
            Assert.Equal(new[] { "HG1003" }, Vsdd.Call("GetMachineNameList", id, "Bending"));
            Assert.Equal(new[] { "HG-R" }, Vsdd.Call("GetMachineNameList", id.Substring(0, 32), "RobotBending"));
            // A machine type that matches no program gives null, not an empty list.
            Assert.Null(Vsdd.Call("GetMachineNameList", id, "Welding"));

            var layouts = (List<string>)Vsdd.Call("GetLayoutNameList");
            // The layout list covers the whole service, so the unique name from NewName must
            // appear exactly once, and empty layout names must be left out.
            Assert.Single(layouts, layout);
            Assert.DoesNotContain("", layouts);
        }
    }
}
