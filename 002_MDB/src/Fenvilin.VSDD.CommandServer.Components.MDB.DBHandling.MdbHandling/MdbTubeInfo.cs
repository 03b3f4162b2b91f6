/*
 * Stores per-component tube geometry and flags in the TubeInfo table, keyed by ComponentID,
 * through the shared MdbAccessor. GetTubeInfo reads many IDs by filling an IN-list marker in the
 * SQL text, while Select, Insert and Copy bind their values as named parameters from a dictionary.
 * Delete splits its ID list into batches of 3000 and adds up the row counts of the separate
 * statements. Copy duplicates one component's row under a new ID inside the database, without
 * reading it into memory first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fenvilin.VSDD.CommandServer.MDB.Accessor;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling.MdbHandling
{
    /// <summary>
    /// Access TubeInfo using MDB.
    /// </summary>
    public class MdbTubeInfo : IDbTubeInfo
    {
        /// <summary>
        /// MdbAccessor.
        /// </summary>
        MdbAccessor _accessor;

        #region IDBHandling implementation

        /// <summary>
        /// MdbAccessor.
        /// </summary>
        public IDbAccessor Accessor
        {
            get
            {
                return this._accessor;
            }
            set
            {
                // The cast means only an MdbAccessor, or null, can be assigned; any other
                // IDbAccessor throws InvalidCastException.
                this._accessor = (MdbAccessor)value;
            }
        }
        #endregion

        /// <summary>
        /// Create MdbTubeInfo instance.
        /// </summary>
        /// <param name="accessor">MDB accessor.</param>
        public MdbTubeInfo(MdbAccessor accessor)
        {
            this._accessor = accessor;
        }

        #region Select
        /// <summary>
        /// Select from MDB.
        /// </summary>
        /// <param name="selKey">keys.</param>
        /// <returns>certain rows.</returns>
        public VSDDDataReader GetTubeInfo(Hashtable selKey)
        {
            // SqlMake fills the [@strIds] marker from selKey, so that entry must hold the ID list
            // text for the IN clause.
            string sql = @"
SELECT
    ComponentID,
    PipeType,
    PipeLength,
    PipeWidth,
    PipeHeight,
    PipeR1,
    PipeR2,
    CadType,
    IsInner,
    IsAttribute,
    UseAttribute,
    EnableRotate,
    EnableFlip,
    IsSeamLine
FROM
    TubeInfo 
WHERE 
    ComponentID IN ([@strIds])
";
            sql = DBHandlingUtil.SqlMake(sql, selKey);
            return this._accessor.Select(sql);
        }
        #endregion

        #region Insert
        /// <summary>
        /// Insert to MDB.
        /// </summary>
        /// <param name="keys">insert keys.</param>
        /// <returns>number of insert rows.</returns>
        public int Insert(System.Collections.Generic.Dictionary<string, object> keys)
        {
            // Values are bound by name from keys to the fourteen placeholders, ComponentID through
            // IsSeamLine, listed in the same order as the column list.
            string sql = @"
INSERT INTO TubeInfo
(
ComponentID, 
PipeType,
PipeLength,
PipeWidth,
PipeHeight,
PipeR1,
PipeR2,
CadType,
IsInner,
IsAttribute,
UseAttribute,
EnableRotate,
EnableFlip,
IsSeamLine
)
VALUES
(
@ComponentID, 
@PipeType,
@PipeLength,
@PipeWidth,
@PipeHeight,
@PipeR1,
@PipeR2,
@CadType,
@IsInner,
@IsAttribute,
@UseAttribute,
@EnableRotate,
@EnableFlip,
@IsSeamLine
)
";
            return this._accessor.Insert(sql, keys);
        }
        #endregion

        #region Delete
        /// <summary>
        /// delete for MDB based on ComponentIDs.
        /// </summary>
        /// <param name="componentIds">componentIds</param>
        /// <returns>count of deleted rows.</returns>
        public int Delete(List<string> componentIds)
        {
            string sql = @"
Delete From TubeInfo 
Where
ComponentID IN ([@ComponentIDs])
";

            // For example, 7000 IDs give three DELETEs: i = 0 and i = 3000 each take 3000, and i =
            // 6000 takes 7000 - 6000 = 1000. An empty list runs no statement and returns 0. A null
            // list throws NullReferenceException at Count.
            int deleteCount = 0;
            for (int i = 0; i < componentIds.Count; i = i + 3000)
            {
                int getCount = 3000;
                if (i + 3000 > componentIds.Count)
                {
                    getCount = componentIds.Count - i;
                }

                // createQueryIn turns this slice of at most 3000 IDs into the text placed inside
                // IN ( ).
                string inIds = DBHandlingUtil.createQueryIn(componentIds.GetRange(i, getCount));
                Hashtable sqlKey = new Hashtable();
                sqlKey.Clear();
                // The key includes the brackets so that it matches the marker in the template
                // exactly.
                sqlKey.Add("[@ComponentIDs]", inIds);
                string dSql = DBHandlingUtil.SqlMake(sql, sqlKey);
                deleteCount += _accessor.Delete(dSql);
            }
            return deleteCount;
        }
        #endregion

        #region Select
        /// <summary>
        /// Select by component ID.
        /// </summary>
        /// <param name="componentId">component ID.</param>
        /// <returns>data.</returns>
        public VSDDDataReader Select(string componentId)
        {
            // Reads a single ID with @ComponentID bound as a parameter; an unknown ID gives an
            // empty reader.
            StringBuilder sb = new StringBuilder();
            sb
                .AppendLine("SELECT")
                .AppendLine("   ComponentID ")
                .AppendLine("   , PipeType ")
                .AppendLine("   , PipeLength ")
                .AppendLine("   , PipeWidth ")
                .AppendLine("   , PipeHeight ")
                .AppendLine("   , PipeR1 ")
                .AppendLine("   , PipeR2 ")
                .AppendLine("   , CadType ")
                .AppendLine("   , IsInner ")
                .AppendLine("   , IsAttribute ")
                .AppendLine("   , UseAttribute ")
                .AppendLine("   , EnableRotate ")
                .AppendLine("   , EnableFlip ")
                .AppendLine("   , IsSeamLine ")
                .AppendLine("FROM ")
                .AppendLine("   TubeInfo ")
                .AppendLine("WHERE ")
                .AppendLine("   ComponentID = @ComponentID ")
            ;
            var dic = new Dictionary<string, object>();
            dic.Add("@ComponentID", componentId);
            return this._accessor.Select(sb.ToString(), dic);
        }
        #endregion

        #region Copy
        /// <summary>
        /// Insert.
        /// </summary>
        /// <param name="orgComponentId">original component Id</param>
        /// <param name="newComponentId">new component Id</param>
        /// <returns>inserted count.</returns>
        public int Copy(string orgComponentId, string newComponentId)
        {
            // This INSERT ... SELECT has no column list, so the selected expressions are matched
            // by position to the TubeInfo columns, with the new ID first. If orgComponentId has no
            // row, nothing is inserted and the count is 0.
            StringBuilder sb = new StringBuilder();
            sb
                .AppendLine("INSERT INTO")
                .AppendLine("    TubeInfo")
                .AppendLine("SELECT ")
                .AppendLine("    @NewComponentID ")
                .AppendLine("    , PipeType ")
                .AppendLine("    , PipeLength ")
                .AppendLine("    , PipeWidth ")
                .AppendLine("    , PipeHeight ")
                .AppendLine("    , PipeR1 ")
                .AppendLine("    , PipeR2 ")
                .AppendLine("    , CadType ")
                .AppendLine("    , IsInner ")
                .AppendLine("    , IsAttribute ")
                .AppendLine("    , UseAttribute ")
                .AppendLine("    , EnableRotate ")
                .AppendLine("    , EnableFlip ")
                .AppendLine("    , IsSeamLine ")
                .AppendLine("FROM ")
                .AppendLine("   TubeInfo ")
                .AppendLine("WHERE ")
                .AppendLine("   ComponentID = @OrgComponentID ")
            ;
            // Only the two IDs are parameters; every other column value is copied from the source
            // row as stored.
            var dic = new Dictionary<string, object>();
            dic.Add("@NewComponentID", newComponentId);
            dic.Add("@OrgComponentID", orgComponentId);
            return this._accessor.Insert(sb.ToString(), dic);
        }
        #endregion

    }
}
