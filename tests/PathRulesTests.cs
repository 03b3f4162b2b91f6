/*
 * Checks the path grammar of vSDDPath, the root and recycle-bin rules of IdUtil and an Encryption
 * round trip. Every test calls these static helpers directly and asserts on their results, with no
 * service command or database step in between.
 */
using Fenvilin.VSDD.CommandServer.Components.Persistences;
using Fenvilin.VSDD.Commons;
using Xunit;

namespace Fenvilin.VSDD.Tests
{
    /// <summary>
    /// vSDD のパス文法 (vSDDPath) と特別なフォルダ (IdUtil) の規則
    /// </summary>
    public class PathRulesTests
    {
        [Fact]
        public void CombineParentNameAndType()
        {
            // Nesting two Combine calls joins the segments with backslashes, giving F1\F2\X.ASSY,
            // and the following asserts split that same string back into its parent, name, type
            // and title.
            string assy = vSDDPath.Combine(vSDDPath.Combine("F1", "F2"), "X.ASSY");
            Assert.Equal(@"F1\F2\X.ASSY", assy);
            Assert.Equal(@"F1\F2", vSDDPath.GetParentPath(assy));
            // A path of a single segment has an empty parent, and the empty path is also what
            // IsRootFolderPath accepts as the root below.
            Assert.Equal("", vSDDPath.GetParentPath("F1"));
            Assert.Equal("X.ASSY", vSDDPath.GetElementName(assy));
            Assert.Equal("ASSY", vSDDPath.GetElementType(assy));
            Assert.Equal("X", vSDDPath.GetElementTitle(assy));
            // A segment with no dot, such as the folder F2, yields an empty type.
            Assert.Equal("", vSDDPath.GetElementType(@"F1\F2"));
        }

        [Fact]
        public void ComponentsInsideComponents()
        {
            string part = @"F1\X.ASSY\p.SEM";
            // For a part under an assembly, the component path starts at the top component
            // (X.ASSY\p.SEM), while the parent folder path skips every component and stops at F1.
            Assert.Equal(@"X.ASSY\p.SEM", vSDDPath.GetComponentPath(part));
            Assert.Equal("F1", vSDDPath.GetParentFolderPath(part));
            Assert.True(vSDDPath.IsTopComponent(@"F1\X.ASSY"));
            Assert.False(vSDDPath.IsTopComponent(part));
        }

        [Fact]
        public void RootAndRecycleBin()
        {
            Assert.True(IdUtil.IsRootFolderId(IdUtil.RootFolderId));
            Assert.False(IdUtil.IsRootFolderId(IdUtil.TrashFolderID));
            // A null id is rejected rather than treated as the root.
            Assert.False(IdUtil.IsRootFolderId(null));
            Assert.True(IdUtil.IsRootFolderPath(""));
            Assert.False(IdUtil.IsRootFolderPath(IdUtil.TrashFolderPath));
            Assert.Equal("RECYCLER", IdUtil.TrashFolderPath);
        }

        [Fact]
        public void EncryptionRoundTrip()
        {
            string secret = Encryption.Encrypt("パスワード pass");
            Assert.NotEqual("パスワード pass", secret);
            Assert.Equal("パスワード pass", Encryption.Decrypt(secret));
            // An empty string must come back unchanged through Encrypt and Decrypt as well.
            Assert.Equal("", Encryption.Decrypt(Encryption.Encrypt("")));
        }
    }
}
