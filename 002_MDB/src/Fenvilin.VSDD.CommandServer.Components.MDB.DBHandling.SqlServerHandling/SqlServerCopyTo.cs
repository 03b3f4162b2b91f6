/*
 * Builds and runs the SQL Server statements that copy a component subtree or a folder subtree,
 * along with their attributes and documents, inside one database. FolderPaths and ComponentPaths
 * hold ancestor-to-descendant rows with Hop >= 0, where NodeID is the ancestor and LeafID the
 * descendant. During a copy, their Hop < 0 rows act as scratch maps from old to new IDs, with
 * LeafID holding the new ID and NodeID the old one. Component copies keep their maps in
 * FolderPaths (-1 components, -2 documents), and folder copies keep theirs in ComponentPaths (-1
 * folders, -2 components, -3 documents). A caller selects the subtree, writes the map rows, runs
 * the inserts that read them, then deletes every Hop < 0 row.
 */
namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.SqlServerHandling
{
    using log4net;
    using Fenvilin.VSDD.CommandServer.MDB.Accessor;
    using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
    using System;
    using System.Collections;
    using System.Reflection;

    public class SqlServerCopyTo : IDbCopyTo, IDbHandling
    {
        private readonly static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Typed as the SQL Server accessor so that Insert, Select, Update and Delete can be called
        /// without casting at each use.
        /// </summary>
        private SqlServerAccessor _accessor = null;

        public IDbAccessor Accessor
        {
            get { return _accessor; }
            set
            {
                // A different IDbAccessor implementation makes this cast throw
                // InvalidCastException, while null passes the cast and is stored.
                _accessor = (SqlServerAccessor)value;
            }
        }

        public SqlServerCopyTo(SqlServerAccessor acces)
        {
            _accessor = acces;
        }

    #region "CopyToDetails"

        public int CopyTo_InsertAttributes7(Hashtable insertKeys)
        {

            // Copies every attribute owned by an old ID that has a Hop < 0 map row in FolderPaths,
            // giving it the mapped new ID as owner. Because the filter is Hop < 0, this covers
            // both component maps (-1) and document maps (-2).
            string sql = @"
insert into Attributes (OwnerID, SchemaAttributeNo, AttributeValue)
select O.LeafID, A.SchemaAttributeNo, A.AttributeValue
from FolderPaths as O, Attributes as A
where O.Hop < 0 and O.NodeID = A.OwnerID";

            sql = DBHandlingUtil.SqlMake(sql, insertKeys);

            return _accessor.Insert(sql);
        }
        public int CopyTo_InsertAttributes10(Hashtable insertKeys)
        {

            // Same copy as CopyTo_InsertAttributes7, but it reads the folder-copy maps in
            // ComponentPaths, so folders, components and documents all keep their attributes.
            string sql = @"
insert into Attributes (OwnerID, SchemaAttributeNo, AttributeValue)
select O.LeafID, A.SchemaAttributeNo, A.AttributeValue
from ComponentPaths O, Attributes as A
where O.Hop < 0 and O.NodeID = A.OwnerID";

            sql = DBHandlingUtil.SqlMake(sql, insertKeys);

            return _accessor.Insert(sql);
        }

		public VSDDDataReader CopyTo_SelectComponentPaths1(Hashtable selectKeys)
        {
            // Returns the source component and its descendants as new-ID candidates, ordered by
            // Hop so that parents come before children. If the destination parent is itself below
            // the source, the NOT EXISTS makes the result empty, which stops a copy into its own
            // subtree.
            string sql = @"
select P1.LeafID as ComponentID from ComponentPaths as P1
where P1.NodeID = '@sourceComponentId'
  and not exists (
        select * from ComponentPaths as P2
        where P2.NodeID = '@sourceComponentId'
          and P2.LeafID = '@destinationParentId')
order by P1.Hop";
		    sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            return _accessor.Select(sql);
        }

		public int CopyTo_InsertComponent3(Hashtable insertKeys)
		{
		    // Inserts one new component per FolderPaths Hop = -1 map row. The first branch covers
		    // components whose old parent was also copied: it takes the parent's new ID and keeps
		    // the name. The second branch covers the copy's root, whose parent has no map row: it
		    // gets '@destinationParentId' and the name '@newTitle'. Each map row has a single old
		    // parent, so it falls in exactly one branch.
		    string sql = @"
insert into Components
  (ComponentID, ParentID, Name, Type,
     Uses, Comment, CreationTime, LastWriteTime, DisableProcessing
, Material, Thickness, MaterialName, OpenX, OpenY, MaterialSizeX, MaterialSizeY, MachineName
, Status, DueTime, StartTime, EndTime, ProcessTimeInSeconds, ProcessStatus, LayoutName
, PunchName, DieName, SetupNumber, DirectModeType, Quantity, SelsavikType, ProcessType, MaterialCode
, SetupFlg, Rotation, Line, Obverse, RotationAngle, ExistSYPK, ApplicationVersion
)
select * from 
(
  select
    PC.LeafID as ComponentID, PP.LeafID as ParentID, C.Name, C.Type,
    C.Uses, C.Comment, C.CreationTime, C.LastWriteTime, C.DisableProcessing
    , C.Material, C.Thickness, C.MaterialName, C.OpenX, C.OpenY, C.MaterialSizeX, C.MaterialSizeY, C.MachineName
    , C.Status, C.DueTime, C.StartTime, C.EndTime, C.ProcessTimeInSeconds, C.ProcessStatus, C.LayoutName
    , C.PunchName, C.DieName, C.SetupNumber, C.DirectModeType, C.Quantity, C.SelsavikType, C.ProcessType, C.MaterialCode
    , C.SetupFlg, C.Rotation, C.Line, C.Obverse, C.RotationAngle, ExistSYPK, ApplicationVersion
  from
    Components as C, FolderPaths as PC, FolderPaths as PP
  where PC.Hop = -1 and PC.NodeID = C.ComponentID
    and C.ParentID = PP.NodeID and PP.Hop = -1
  union
  select
    PC.LeafID as ComponentID, '@destinationParentId' as ParentID, N'@newTitle' as Name, C.Type,
    C.Uses, C.Comment, C.CreationTime, C.LastWriteTime, C.DisableProcessing
    , C.Material, C.Thickness, C.MaterialName, C.OpenX, C.OpenY, C.MaterialSizeX, C.MaterialSizeY, C.MachineName
    , C.Status, C.DueTime, C.StartTime, C.EndTime, C.ProcessTimeInSeconds, C.ProcessStatus, C.LayoutName
    , C.PunchName, C.DieName, C.SetupNumber, C.DirectModeType, C.Quantity, C.SelsavikType, C.ProcessType, C.MaterialCode
    , C.SetupFlg, C.Rotation, C.Line, C.Obverse, C.RotationAngle, ExistSYPK, ApplicationVersion
  from
    Components as C, FolderPaths as PC
  where PC.Hop = -1 and PC.NodeID = C.ComponentID
    and not exists (
          select * from FolderPaths as PP
          where C.ParentID = PP.NodeID and PP.Hop = -1)
) AS XXX";

			sql = DBHandlingUtil.SqlMake( sql, insertKeys );

			return _accessor.Insert( sql );
		}

        public int CopyTo_InsertComponent3_SubPartsSameSuffix(Hashtable insertKeys)
        {
            // Same two-branch copy as CopyTo_InsertComponent3, but every copied name, the root's
            // included, becomes the old name followed by '@suffix'. For example, "Part" with
            // suffix "_2" gives "Part_2", and the root takes no separate title here.
            string sql = @"
insert into Components
(ComponentID, ParentID, Name, Type,
     Uses, Comment, CreationTime, LastWriteTime, DisableProcessing
, Material, Thickness, MaterialName, OpenX, OpenY, MaterialSizeX, MaterialSizeY, MachineName
, Status, DueTime, StartTime, EndTime, ProcessTimeInSeconds, ProcessStatus, LayoutName
, PunchName, DieName, SetupNumber, DirectModeType, Quantity, SelsavikType, ProcessType, MaterialCode
, SetupFlg, Rotation, Line, Obverse, RotationAngle, ExistSYPK, ApplicationVersion
)
select * from 
(
  select
    PC.LeafID as ComponentID, PP.LeafID as ParentID, C.Name + '@suffix' as Name, C.Type,
    C.Uses, C.Comment, C.CreationTime, C.LastWriteTime, C.DisableProcessing
    , C.Material, C.Thickness, C.MaterialName, C.OpenX, C.OpenY, C.MaterialSizeX, C.MaterialSizeY, C.MachineName
    , C.Status, C.DueTime, C.StartTime, C.EndTime, C.ProcessTimeInSeconds, C.ProcessStatus, C.LayoutName
    , C.PunchName, C.DieName, C.SetupNumber, C.DirectModeType, C.Quantity, C.SelsavikType, C.ProcessType, C.MaterialCode
    , C.SetupFlg, C.Rotation, C.Line, C.Obverse, C.RotationAngle, ExistSYPK, ApplicationVersion
  from
    Components as C, FolderPaths as PC, FolderPaths as PP
  where PC.Hop = -1 and PC.NodeID = C.ComponentID
    and C.ParentID = PP.NodeID and PP.Hop = -1
  union
  select
    PC.LeafID as ComponentID, '@destinationParentId' as ParentID, C.Name + '@suffix' as Name, C.Type,
    C.Uses, C.Comment, C.CreationTime, C.LastWriteTime, C.DisableProcessing
    , C.Material, C.Thickness, C.MaterialName, C.OpenX, C.OpenY, C.MaterialSizeX, C.MaterialSizeY, C.MachineName
    , C.Status, C.DueTime, C.StartTime, C.EndTime, C.ProcessTimeInSeconds, C.ProcessStatus, C.LayoutName
    , C.PunchName, C.DieName, C.SetupNumber, C.DirectModeType, C.Quantity, C.SelsavikType, C.ProcessType, C.MaterialCode
    , C.SetupFlg, C.Rotation, C.Line, C.Obverse, C.RotationAngle, ExistSYPK, ApplicationVersion
  from
    Components as C, FolderPaths as PC
  where PC.Hop = -1 and PC.NodeID = C.ComponentID
    and not exists (
          select * from FolderPaths as PP
          where C.ParentID = PP.NodeID and PP.Hop = -1)
) AS XXX";

            sql = DBHandlingUtil.SqlMake(sql, insertKeys);

            return _accessor.Insert(sql);
        }

        public int CopyTo_UpdateComponentCreationTime(Hashtable updateKeys, bool isComponentCreationTime)
        {
            String sql = "";

            // The true branch stamps the server's current time. The false branch writes the
            // caller's '@componentCreationTime' text as a quoted literal that SQL Server must be
            // able to convert.
            if (isComponentCreationTime){
                sql = @"
update Components set
  CreationTime = GETDATE()
where ComponentID = '@createdComponentId'";
            }else{
                // The concatenated pieces still leave spaces before CreationTime and before where,
                // so the statement stays valid on one line.
                sql = "\r\nupdate Components set" +
                    "  CreationTime = '@componentCreationTime'" +
                    " where ComponentID = '@createdComponentId'";
            }
            sql = DBHandlingUtil.SqlMake(sql, updateKeys);

            return _accessor.Update(sql);
        }

        public VSDDDataReader CopyTo_SelectComponent3(Hashtable selectKeys)
        {
            // Lists components under the destination parent that share both Name and Type with the
            // source, which serves as a name-clash check before or after a copy. Including
            // CreationTime lets a caller compare the candidates.
            string sql = @"
select C1.ComponentID, C1.Name, C1.CreationTime 
from Components as C1, Components as C2
where C1.ParentID = '@destinationParentId'
  and C1.Name = C2.Name and C1.Type = C2.Type
  and C2.ComponentID = '@sourceComponentId'";
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            return _accessor.Select(sql);
        }

        public int CopyTo_UpdateComponentName3(Hashtable updateKeys)
        {
            // Moves a created component under '@destinationParentId' and renames it in one
            // statement, touching only the row whose ID is '@createdComponentId'.
            string sql = @"
update Components set
  ParentID = '@destinationParentId',
  Name = '@componentTitle'
where ComponentID = '@createdComponentId'";
            sql = DBHandlingUtil.SqlMake(sql, updateKeys);

            return _accessor.Update(sql);
        }

        public int CopyTo_InsertComponentPaths8(Hashtable insertKeys)
        {
            // Rebuilds the internal ancestor rows of a copied component tree. For each descendant
            // of the source (P1), it takes every ancestor row of that descendant (P2) and keeps it
            // only when both ends have a FolderPaths Hop = -1 map, then maps both ends and keeps
            // Hop. As a result, links to ancestors outside the copied set are not produced here.
            string sql = @"
insert into ComponentPaths (LeafID, Hop, NodeID)
select PL.LeafID, P2.Hop, PN.LeafID
from
  ComponentPaths as P1, ComponentPaths as P2,
  FolderPaths as PL, FolderPaths as PN
where P1.NodeID = '@sourceComponentId' and P1.Hop >= 0
  and P1.LeafID = P2.LeafID and P2.Hop >= 0
  and P2.LeafID = PL.NodeID and PL.Hop = -1
  and P2.NodeID = PN.NodeID and PN.Hop = -1";
            sql = DBHandlingUtil.SqlMake(sql, insertKeys);

            return _accessor.Insert(sql);
        }

        public int CopyTo_InsertComponentPaths2xN(Hashtable insertKeys)
        {
            // Records the folder map row (Hop -1) for one folder. The insert happens only if
            // '@oldId' is a folder and '@newId' is not already a folder ID, so an existing ID is
            // never reused.
            string sql = @"
insert into ComponentPaths (LeafID, Hop, NodeID)
select '@newId', -1, '@oldId' from Folders
where FolderID = '@oldId'
  and not exists (select * from Folders where FolderID = '@newId')";
            sql = DBHandlingUtil.SqlMake(sql, insertKeys);
            return _accessor.Insert(sql);
        }

		public VSDDDataReader CopyTo_SelectComponentID4(Hashtable selectKeys)
		{
            // Returns the components that descend, through ComponentPaths, from any component
            // whose parent folder appears as a LeafID under '@sourceFolderId' in FolderPaths.
            // These are the components a folder copy has to map.
            string sql = @"
select ComponentID from Components as C
where
C.ComponentID in (
  select CP.LeafID
  from FolderPaths as FP, Components as C, ComponentPaths as CP
  where FP.NodeID = '@sourceFolderId'
    and FP.LeafID = C.ParentID
    and C.ComponentID = CP.NodeID
)";
		    sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            return _accessor.Select(sql);
        }

        public int CopyTo_InsertComponentPaths5xN(Hashtable insertKeys)
		{
		    // Records a component map row (Hop -2) in ComponentPaths, under the same existence
		    // guards as the folder map.
		    string sql = @"
insert into ComponentPaths (LeafID, Hop, NodeID)
select '@newId', -2, '@oldId' from Components
where ComponentID = '@oldId'
  and not exists (select * from Components where ComponentID = '@newId')";
			sql = DBHandlingUtil.SqlMake( sql, insertKeys );

			return _accessor.Insert( sql );
        }

        public int CopyTo_InsertComponentPaths8xN(Hashtable insertKeys)
        {
            // Records a document map row (Hop -3) in ComponentPaths, inserted only when '@oldId'
            // is a document and '@newId' is not.
            string sql = @"
insert into ComponentPaths (LeafID, Hop, NodeID)
select '@newId', -3, '@oldId' from Documents
where DocumentID = '@oldId'
  and not exists (select * from Documents where DocumentID = '@newId')";
            sql = DBHandlingUtil.SqlMake(sql, insertKeys);

            return _accessor.Insert(sql);
        }

        public int CopyTo_InsertComponentPaths13(Hashtable insertKeys)
        {
            // Rebuilds the component ancestor rows for a folder copy. It starts from components
            // whose parent lies in the source folder's subtree, takes each of their descendants
            // and those descendants' ancestor rows, and maps both ends through the Hop = -2 maps.
            // Rows with an unmapped end are dropped, and Hop is copied unchanged.
            string sql = @"
insert into ComponentPaths (LeafID, Hop, NodeID)
select PL.LeafID, P2.Hop, PN.LeafID
from
  FolderPaths as FP, Components as C,
  ComponentPaths as P1, ComponentPaths as P2,
  ComponentPaths as PL, ComponentPaths as PN
where FP.NodeID = '@sourceFolderId' and FP.Hop >= 0
  and FP.LeafID = C.ParentID
  and C.ComponentID = P1.NodeID and P1.Hop >= 0
  and P1.LeafID = P2.LeafID and P2.Hop >= 0
  and P2.LeafID = PL.NodeID and PL.Hop = -2
  and P2.NodeID = PN.NodeID and PN.Hop = -2";
            sql = DBHandlingUtil.SqlMake(sql, insertKeys);

            return _accessor.Insert(sql);
        }

        public int CopyTo_DeleteComponentPaths14(Hashtable dbKey)
		{
            // Removes every map row in ComponentPaths, from any copy, so the inserts that read Hop
            // < 0 must all run before this.
            string sql = "delete from ComponentPaths where Hop < 0";
			sql = DBHandlingUtil.SqlMake( sql, dbKey );

			return _accessor.Delete( sql );
		}

        public VSDDDataReader CopyTo_SelectDocuments4(Hashtable selectKeys)
        {
            // Lists documents owned by the source component or any of its descendants, which are
            // the documents a component copy has to map.
            string sql = @"
select DocumentID from Documents as D
where
D.OwnerID in (
  select P.LeafID from ComponentPaths as P
  where P.NodeID = '@sourceComponentId')";
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            return _accessor.Select(sql);
        }

        public int CopyTo_InsertDocuments6(Hashtable insertKeys)
        {
            // Copies each document that has a FolderPaths Hop = -2 map, re-owning it to the new ID
            // of its owner component from the Hop = -1 maps. Name and both times are kept from the
            // original.
            string sql = @"
insert into Documents
  (DocumentID, OwnerID, Name, Type,
     Comment, CreationTime, LastWriteTime)
select
  PD.LeafID as DocumentID, PO.LeafID as OwnerID, D.Name, D.Type,
  D.Comment, D.CreationTime, D.LastWriteTime
from
  Documents as D, FolderPaths as PD, FolderPaths as PO
where PD.Hop = -2 and PD.NodeID = D.DocumentID
  and D.OwnerID = PO.NodeID and PO.Hop = -1";
            sql = DBHandlingUtil.SqlMake(sql, insertKeys);

            return _accessor.Insert(sql);
        }

        public VSDDDataReader CopyTo_SelectDocuments61(Hashtable selectKeys)
        {
            // Returns the new owner ID and type for exactly the rows CopyTo_InsertDocuments6
            // creates, without the document IDs.
            string sql = @"
SELECT
  PO.LeafID as OwnerID, D.Type
FROM
  Documents as D, FolderPaths as PD, FolderPaths as PO
WHERE PD.Hop = -2 and PD.NodeID = D.DocumentID
  and D.OwnerID = PO.NodeID and PO.Hop = -1";
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            return _accessor.Select(sql);
        }

        public VSDDDataReader CopyTo_SelectDocuments7(Hashtable selectKeys)
        {
            // Gathers the documents a folder copy must duplicate. These are documents owned by a
            // folder under '@sourceFolderId', plus those owned by a component that descends from a
            // component whose parent is such a folder.
            string sql = @"
select DocumentID, OwnerID from Documents as D
where
D.OwnerID in (
  select P.LeafID from FolderPaths as P
  where P.NodeID = '@sourceFolderId')
or
D.OwnerID in (
  select CP.LeafID from ComponentPaths as CP, Components as C, FolderPaths as FP
  where FP.NodeID = '@sourceFolderId'
    and C.ComponentID = CP.NodeID
    and FP.LeafID = C.ParentID)";
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            return _accessor.Select(sql);
        }

        public int CopyTo_InsertDocuments9(Hashtable insertKeys)
        {
            // Copies each document that has a ComponentPaths Hop = -3 map, and its owner may be a
            // copied folder (-1) or a copied component (-2). Unlike CopyTo_InsertDocuments6,
            // CreationTime becomes the server's current time.
            string sql = @"
insert into Documents
  (DocumentID, OwnerID, Name, Type,
     Comment, CreationTime, LastWriteTime)
select
  PD.LeafID as DocumentID, PO.LeafID as OwnerID, D.Name, D.Type,
  D.Comment, GETDATE() as CreationTime, D.LastWriteTime
from
  Documents as D, ComponentPaths as PD, ComponentPaths as PO
where PD.Hop = -3 and PD.NodeID = D.DocumentID
  and D.OwnerID = PO.NodeID and PO.Hop in (-1, -2)";
            sql = DBHandlingUtil.SqlMake(sql, insertKeys);

            return _accessor.Insert(sql);
        }

        public VSDDDataReader CopyTo_SelectDocuments91(Hashtable selectKeys)
        {
            // Returns the new owner ID and type for the rows CopyTo_InsertDocuments9 creates.
            string sql = @"
SELECT
  PO.LeafID as OwnerID, D.Type
FROM
  Documents as D, ComponentPaths as PD, ComponentPaths as PO
WHERE PD.Hop = -3 and PD.NodeID = D.DocumentID
  and D.OwnerID = PO.NodeID and PO.Hop in (-1, -2)";
            sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            return _accessor.Select(sql);
        }

        public int CopyTo_InsertFolderPaths2xN(Hashtable dbKey)
        {
            // Records a component map row (Hop -1) in FolderPaths for a component copy, guarded so
            // that '@oldId' exists and '@newId' is unused.
            string sql = @"
insert into FolderPaths (LeafID, Hop, NodeID)
select '@newId', -1, '@oldId' from Components
where ComponentID = '@oldId'
  and not exists (select * from Components where ComponentID = '@newId')";
            sql = DBHandlingUtil.SqlMake(sql, dbKey);
            return _accessor.Insert(sql);
        }

        public int CopyTo_InsertFolderPaths5xN(Hashtable dbKey)
        {
            // Records a document map row (Hop -2) in FolderPaths for a component copy, under the
            // same guards.
            string sql = @"
insert into FolderPaths (LeafID, Hop, NodeID)
select '@newId', -2, '@oldId' from Documents
where DocumentID = '@oldId'
  and not exists (select * from Documents where DocumentID = '@newId')";
            sql = DBHandlingUtil.SqlMake(sql, dbKey);

            return _accessor.Insert(sql);
        }

        public int CopyTo_DeleteFolderPaths10(Hashtable dbKey)
        {
            // Removes every FolderPaths map row, which must come after every insert that reads
            // those maps.
            string sql = @"
delete from FolderPaths where Hop < 0";
            sql = DBHandlingUtil.SqlMake(sql, dbKey);

            return _accessor.Delete(sql);
        }

        public VSDDDataReader CopyTo_SelectFolderPaths1(Hashtable dbKey)
        {
            // Folder counterpart of CopyTo_SelectComponentPaths1: it returns the source folder's
            // descendants ordered by Hop, or nothing when the destination lies inside the source
            // subtree.
            string sql = @"
SELECT
P1.LeafID as FolderID
FROM
FolderPaths AS P1
WHERE
P1.NodeID = '@sourceFolderId' AND
NOT EXISTS 
(
    SELECT
    *
    FROM
    FolderPaths as P2
    WHERE
    P2.NodeID = '@sourceFolderId' AND
    P2.LeafID = '@destinationParentId'
)
ORDER BY P1.Hop";
            sql = DBHandlingUtil.SqlMake(sql, dbKey);
			return _accessor.Select(sql);
        }

        public int CopyTo_InsertFolders3(Hashtable dbKey)
        {
            // Inserts one folder per ComponentPaths Hop = -1 map. A folder whose parent was copied
            // gets the parent's new ID, and the copy's root gets '@destinationParentId'. Names are
            // kept, and CreationTime is set to the current time.
            string sql = @"
insert into Folders
  (FolderID, ParentID, Name, Type,
     Comment, CreationTime, LastWriteTime)
select * from 
(
  select
    PF.LeafID as FolderID, PP.LeafID as ParentID, F.Name, F.Type,
    F.Comment, GETDATE() as CreationTime, F.LastWriteTime
  from
    Folders as F, ComponentPaths as PF, ComponentPaths as PP
  where PF.Hop = -1 and PF.NodeID = F.FolderID
    and F.ParentID = PP.NodeID and PP.Hop = -1
  union
  select
    PF.LeafID as FolderID, '@destinationParentId' as ParentID, F.Name, F.Type,
    F.Comment, GETDATE() as CreationTime, F.LastWriteTime
  from
    Folders as F, ComponentPaths as PF
  where PF.Hop = -1 and PF.NodeID = F.FolderID
    and not exists (
          select * from ComponentPaths as PP
          where F.ParentID = PP.NodeID and PP.Hop = -1)
) AS XXX";
            sql = DBHandlingUtil.SqlMake(sql, dbKey);

            return _accessor.Insert(sql);
        }

        public VSDDDataReader CopyTo_SelectFolders15(Hashtable dbKey)
        {
            // Lists folders under the destination parent whose name matches the source folder's,
            // for detecting a name clash. Type is not compared.
            string sql = @"
select F1.FolderID, F1.Name
from Folders as F1, Folders as F2
where F1.ParentID = '@destinationParentId'
  and F1.Name = F2.Name
  and F2.FolderID = '@sourceFolderId'";
            sql = DBHandlingUtil.SqlMake(sql, dbKey);
			return _accessor.Select(sql);
        }

        public int CopyTo_InsertFolderPaths11(Hashtable dbKey)
        {
            // Copies the ancestor rows that lie wholly inside the copied folder tree, mapping both
            // ends through the ComponentPaths Hop = -1 maps and keeping Hop.
            string sql = @"
insert into FolderPaths (LeafID, Hop, NodeID)
select PL.LeafID, P2.Hop, PN.LeafID
from
  FolderPaths as P1, FolderPaths as P2,
  ComponentPaths as PL, ComponentPaths as PN
where P1.NodeID = '@sourceFolderId' and P1.Hop >= 0
  and P1.LeafID = P2.LeafID and P2.Hop >= 0
  and P2.LeafID = PL.NodeID and PL.Hop = -1
  and P2.NodeID = PN.NodeID and PN.Hop = -1";
            sql = DBHandlingUtil.SqlMake(sql, dbKey);
			return _accessor.Insert(sql);
        }

        public int CopyTo_InsertFolderPaths12(Hashtable dbKey)
        {
            // Links each copied folder to the destination and to the destination's ancestors. PC
            // pairs each descendant of the source with its depth Diff below the source, and PP
            // takes each ancestor row of '@destinationParentId'. The new Hop is Diff + PP.Hop + 1,
            // so a child of the source (Diff 1), measured against the destination's own Hop 0 row,
            // becomes Hop 2 below the destination.
            string sql = @"
insert into FolderPaths (LeafID, Hop, NodeID)
select PL.LeafID, PC.Diff + PP.Hop + 1, PP.NodeID
from
  (
    select P2.LeafID, P1.Hop as Diff
    from FolderPaths as P1, FolderPaths as P2
    where P1.NodeID = '@sourceFolderId' and P1.Hop >= 0
      and P1.LeafID = P2.LeafID
      and P1.Hop = P2.Hop
  ) as PC,
  FolderPaths as PP,
  ComponentPaths as PL
where PP.LeafID = '@destinationParentId' and PP.Hop >= 0
  and PC.LeafID = PL.NodeID and PL.Hop = -1";
            sql = DBHandlingUtil.SqlMake(sql, dbKey);

            return _accessor.Insert(sql);
        }

        public VSDDDataReader createQueryForPartProgramDocument(Hashtable selectKeys)
        {
            // The '[@ComponentID]' token sits inside IN ( ) without quotes, so it must become a
            // complete, already quoted list of IDs. AssignmentName carries NodeName only for the
            // Blanking category with a NodeName other than '000', and is NULL in every other case.
            string sql = @"
SELECT 
    CO.ComponentID,
    TS.ProgramID,
    PI.InstanceName,
    PP.ProcessName,
    PP.MachineName,
    TS.ProgramName,
    TS.LayoutName,
    CASE WHEN (PP.Category = 'Blanking' AND TS.NodeName <> '000') THEN TS.NodeName ELSE NULL END AS AssignmentName,
    TS.Line,
    DO.DocumentID,
    DO.Name,
    DO.Type,
    DO.Comment,
    DO.CreationTime,
    DO.LastWriteTime
FROM
    Components CO,
    Documents DO,
    ProcessInstance PI,
    PartProcessing PP,
    ToolSetup TS
WHERE
    CO.ComponentID IN ( [@ComponentID] ) AND
CO.ComponentID = TS.ComponentID AND
TS.ProgramID = DO.OwnerID AND
(
    TS.ComponentID = PP.ComponentID AND
    TS.ProcessID = PP.ProcessID AND
    TS.SequenceID = PP.SequenceID 
) AND
(
    PP.ComponentID = PI.ComponentID AND
    PP.ProcessID = PI.ProcessID
)
ORDER BY CO.ComponentID, TS.ProgramID, DO.DocumentID
            ";


            sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            return _accessor.Select(sql);
        }

        public VSDDDataReader createQueryForPartProgram(Hashtable selectKeys)
        {
            // Same program rows as createQueryForPartProgramDocument, but without the join to
            // Documents, so programs that own no document still appear.
            string sql = @"
SELECT 
	CO.ComponentID,
	TS.ProgramID,
	PI.InstanceName,
	PP.ProcessName,
	PP.MachineName,
	TS.ProgramName,
	TS.LayoutName,
    CASE WHEN (PP.Category = 'Blanking' AND TS.NodeName <> '000') THEN TS.NodeName ELSE NULL END AS AssignmentName, 
    TS.Line
FROM
	Components CO,
	ProcessInstance PI,
	PartProcessing PP,
	ToolSetup TS
WHERE
	CO.ComponentID IN ( [@ComponentID] ) AND
CO.ComponentID = TS.ComponentID AND
(
    TS.ComponentID = PP.ComponentID AND
    TS.ProcessID = PP.ProcessID AND
    TS.SequenceID = PP.SequenceID 
) AND
(
    PP.ComponentID = PI.ComponentID AND
    PP.ProcessID = PI.ProcessID
)
ORDER BY CO.ComponentID, TS.ProgramID
";


            sql = DBHandlingUtil.SqlMake(sql, selectKeys);
            return _accessor.Select(sql);
        }
        #endregion
    }
}
