/*
 * Tests name uniqueness and the clean-up of duplicate names, all through service calls. The
 * uniqueness tests turn the same-type and other-type settings on to 1. They reset both settings to
 * 0 in finally blocks, because the settings stay in the service and the other tests rely on the
 * default. That default lets the same name exist in different folders. The clean-up tests work on
 * the same duplicates in sequence. They find them with DuplicateComponentsSearch, rename one to an
 * auto-converted name, move one to the recycle bin, and check that the ComponentLock table is
 * emptied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Fenvilin.VSDD.Components.Persistences;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// J6 部品名の一意性 (検査と設定)、J7 同名部品の整理 (サービスのコマンド操作経由)
    /// </summary>
    public class ComponentNameTests
    {
        #region J6 一意性

        [Fact]
        public void NameUniquenessChecksAndSettings()
        {
            // hx is only a path. Nothing is saved there until the last line of the test.
            string f = Parts.Folder(), g = Parts.Folder(), h = Parts.Folder(), x = Vsdd.NewName("x");
            // 既定 (0) では別のフォルダに同じ名前の部品を登録できる
            string fx = Parts.SaveSem(f, x), gx = Parts.SaveSem(g, x), hx = h + @"\" + x + ".SEM";
            // OrderBy on a bool puts false first, so fx, the queried path, comes before gx
            // whatever order the service returns.
            Assert.Equal(new[] { fx, gx }, ((IList<string>)Vsdd.Call("GetDuplicateComponent", fx, false)).OrderBy(p => p == gx));
            // Under the default setting, an unsaved path whose name already exists elsewhere gives
            // an empty string.
            Assert.Equal("", Vsdd.Call("IsExistMultipleNames", new List<string> { hx }));
            Assert.Equal(x, Vsdd.Call("GetLastRegisterdComponentName", g, x, "SEM"));
            try
            {
                Vsdd.Call("SaveUniqueSettingBetweenSameTypes", 1);
                Assert.Equal(1, Vsdd.Call("LoadUniqueSettingBetweenSameTypes"));
                // With setting 1, the same check returns a single string that names both existing
                // paths.
                string multiple = (string)Vsdd.Call("IsExistMultipleNames", new List<string> { hx });
                Assert.Contains(fx, multiple);
                Assert.Contains(gx, multiple);
                Assert.Contains("path duplicated", Assert.Throws<FaultException>(() => Parts.SaveSem(h, x)).Message);
            }
            finally
            {
                // Resets the setting to the default even when an assertion fails, because the
                // value stays in the service.
                Vsdd.Call("SaveUniqueSettingBetweenSameTypes", 0);
            }
            // The same save that failed above now succeeds, which shows the refusal came from the
            // setting.
            Parts.SaveSem(h, x);
        }

        [Fact]
        public void OtherTypesAndCopiedNames()
        {
            string f = Parts.Folder(), g = Parts.Folder(), y = Vsdd.NewName("y");
            Vsdd.CreateComponent(f, y, "SM");
            string gy = g + @"\" + y + ".SEM";
            // 種類の違う同名 (SM と SEM) は isUnique2 / 異種間の設定で対象になる
            Assert.Equal(new[] { f + @"\" + y + ".SM" }, (IList<string>)Vsdd.Call("GetDuplicateComponent", gy, true));
            // With false, only same-type duplicates count, and there are none.
            Assert.Empty((IList<string>)Vsdd.Call("GetDuplicateComponent", gy, false));
            try
            {
                Vsdd.Call("SaveUniqueSettingBetweenSameTypes", 1);
                Vsdd.Call("SaveUniqueSettingBetweenOtherTypes", 1);
                Assert.Equal(1, Vsdd.Call("LoadUniqueSettingBetweenOtherTypes"));
                Assert.Contains("path duplicated", Assert.Throws<FaultException>(() => Parts.SaveSem(g, y)).Message);
                // With the other-type setting back at 0, the SEM can be saved, because the only
                // clashing name belongs to the SM. The same-type setting stays at 1 while this
                // happens.
                Vsdd.Call("SaveUniqueSettingBetweenOtherTypes", 0);
                Parts.SaveSem(g, y);
            }
            finally
            {
                Vsdd.Call("SaveUniqueSettingBetweenSameTypes", 0);
                Vsdd.Call("SaveUniqueSettingBetweenOtherTypes", 0);
            }

            // 同じフォルダへ名前を指定せずに複写すると -COPY の付いた名前になり、最後に登録した名前として返る
            Vsdd.Call("CopyWithNewTitle", gy, g, null);
            // The titles come back in the order y, then y-COPY.
            Assert.Equal(new[] { y, y + "-COPY" }, (List<string>)Vsdd.Call("GetComponentTitlesUsedCopying", new List<string> { y + ".SEM" }, g));
            Assert.Equal(y + "-COPY", Vsdd.Call("GetLastRegisterdComponentName", g, y, "SEM"));
            // A name with no component in the folder gives a fault instead of a name.
            Assert.Contains("Target not found.", Assert.Throws<FaultException>(() => Vsdd.Call("GetLastRegisterdComponentName", g, "none", "SEM")).Message);
        }

        #endregion

        #region J7 同名部品の整理

        [Fact]
        public void DuplicateComponentsAreFoundRenamedAndRecycled()
        {
            string d = Vsdd.NewName("d");
            string fd = Parts.SaveSem(Parts.Folder(), d), gd = Parts.SaveSem(Parts.Folder(), d), hd = Parts.SaveSem(Parts.Folder(), d);
            // Keeps only the rows for this test's name, so duplicates left by other tests do not
            // change the result. Each row gives the name under DataName and the path under
            // ElementPath.
            Func<IEnumerable<string>> found = () => ((List<IDictionary<string, string>>)Vsdd.Call("DuplicateComponentsSearch", true, false))
                .Where(x => x["DataName"] == d).Select(x => x["ElementPath"]);
            // Both sides are sorted, so the order in which the service returns rows does not
            // matter.
            Assert.Equal(new[] { fd, gd, hd }.OrderBy(p => p), found().OrderBy(p => p));

            // 自動変換名 (-1, -2 ...) で名前を変える (SEM ファイルも)
            string gid = Parts.Load(gd).ID;
            // The first proposal for d is d-1.
            string name = (string)Vsdd.Call("DuplicateComponentsAutoConvertNameConfirm", gid, d, "SEM", false);
            Assert.Equal(d + "-1", name);
            string renamed = (string)Vsdd.Call("DuplicateComponentsRenameComponentById", new EntityKey(gid, null), name + ".SEM", "test-pc", "tester", "Tests", true);
            Assert.Equal(gd.Replace(d + ".SEM", name + ".SEM"), renamed);
            // The last argument true rewrites the Name inside the SEM document to the new name.
            // The rename-by-path test passes false and the old Name stays.
            Assert.Contains("Name=\"" + name + "\"", Parts.Download(renamed + @"\" + name + ".SEM.11000"));
            // d-1 is now taken, so the proposal for the third component is d-2.
            Assert.Equal(d + "-2", Vsdd.Call("DuplicateComponentsAutoConvertNameConfirm", Parts.Load(hd).ID, d, "SEM", false));

            // ごみ箱へ移すと同名の対象から外れる
            Assert.True((bool)Vsdd.Call("DuplicateComponentsMoveToRecycleBin", hd));
            Assert.Null(Parts.Load(hd));
            // After gd is renamed and hd is recycled, only fd still has the name d, so d drops out
            // of the duplicate results.
            Assert.Empty(found());

            string fid = Parts.Load(fd).ID;
            var export = (IDictionary<string, IList<Fenvilin.VSDD.Components.Component>>)Vsdd.Call("DuplicateComponentsGetExportTargetList", new List<string> { fid });
            Assert.Equal(fd, export[fid].Single().Path);

            Vsdd.Call("LockComponent", fid, "Tests");
            const string locks = "SELECT COUNT(*) FROM ComponentLock WHERE ComponentID = @id";
            // Query returns each row as a string, so the lock count is compared as "1".
            Assert.Equal("1", Vsdd.Query(locks, fid)[0]);
            Vsdd.Call("DuplicateComponentsDeleteLockTable");
            Assert.Equal("0", Vsdd.Query(locks, fid)[0]);
        }

        [Fact]
        public void DuplicateSearchByTypePairsAndRenameByPath()
        {
            string e = Vsdd.NewName("e"), g = Parts.Folder();
            string fe = Parts.SaveSem(Parts.Folder(), e);
            Vsdd.CreateComponent(g, e, "SM");
            // unique1 selects same-type pairs and unique2 selects pairs of different types.
            Func<bool, bool, IEnumerable<string>> found = (unique1, unique2) => ((List<IDictionary<string, string>>)Vsdd.Call("DuplicateComponentsSearch", unique1, unique2))
                .Where(x => x["DataName"] == e).Select(x => x["ElementPath"]);
            // SEM と SM の同名は種類間 (unique2) の検索でだけ見つかる
            Assert.Empty(found(true, false));
            Assert.Equal(new[] { fe, g + @"\" + e + ".SM" }, found(false, true));

            // パス指定で SEM を更新せずに名前を変えると、SEM ファイルと文書名はそのまま
            string renamed = (string)Vsdd.Call("DuplicateComponentsRenameComponent", new EntityKey(null, fe), e + "-1.SEM", "test-pc", "tester", "Tests", false);
            Assert.Equal(fe.Replace(e + ".SEM", e + "-1.SEM"), renamed);
            // The document keeps its old title in its path and its old Name inside the file,
            // because the SEM is not updated.
            Assert.Contains("Name=\"" + e + "\"", Parts.Download(renamed + @"\" + e + ".SEM.11000"));
            // After the rename to e-1, the SEM no longer shares its name with the SM.
            Assert.Empty(found(false, true));

            // 無い部品をごみ箱へ移す指示は何もせず成功する
            Assert.True((bool)Vsdd.Call("DuplicateComponentsMoveToRecycleBin", g + @"\none.SEM"));
        }

        #endregion
    }
}
