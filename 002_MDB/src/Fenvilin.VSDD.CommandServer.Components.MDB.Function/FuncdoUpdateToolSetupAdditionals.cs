/*
 * Updates a component's program records in the PartProcessing and ToolSetup tables, or creates
 * them when they are missing, then rebuilds its attributes and stores its program update time.
 * Callers identify a program either by program ID or by a key set of component, instance, assembly
 * setup, process, machine, program, layout, assignment and line. Both public paths end in
 * doUpdateToolSetupInner. It resolves the table keys (component, process, sequence and node name)
 * and updates both tables, raising an error when either update touches more than one row. When the
 * key set finds no program but the component exists, InsertProgram builds ProcessInstance,
 * PartProcessing and ToolSetup rows in that order, reusing process and sequence IDs that already
 * exist. Column values arrive as strings and are parsed into typed items before insertion.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using log4net;
using Fenvilin.VSDD.Components;
using Fenvilin.VSDD.Components.Persistences;
using Fenvilin.VSDD.Shell;
using Fenvilin.VSDD.CommandServer.Engine;
using Fenvilin.VSDD.CommandServer.MDB;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.DataStore;
using Fenvilin.VSDD.CommandServer.Components.MDB.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.Function.Common;
using Fenvilin.VSDD.CommandServer.Components.MDB.DBHandling;
using Fenvilin.VSDD.CommandServer.Components.MDB.CommonNC;

using Fenvilin.VSDD.Shell.PISearchConditions;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Function
{
	/// <summary>
	///  do UpdateToolSetupAdditionals function for semModel
	/// </summary>
	public class FuncdoUpdateToolSetupAdditionals : BaseFunction
	{
		private static readonly ILog logger = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

		/// <summary>
		/// Stands in for a null or empty Line, so a key-set lookup always carries a line value.
		/// </summary>
		const string PROGRAM_KEY_LINE_DEFAULT_VALUE = "0";

		#region Property
		/// <summary>
		/// Decides where InsertProgram gets a new sequence ID. When true (the default) it generates
		/// one; when false it reads vals["SequenceID"], which must then be present.
		/// </summary>
		public bool IsCreateSequenceID
		{
			get { return _isCreateSequenceID; }
			set { _isCreateSequenceID = value; }
		}
		#endregion

		#region Refields
		private bool _isCreateSequenceID = true;
		#endregion
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="funcData">FuncData</param>
		public FuncdoUpdateToolSetupAdditionals( FuncData funcData )
			: base(funcData)
		{
		}

		/// <summary>
		/// Key-set overload without an assembly setup name; it passes string.Empty, the same value
		/// the full overload uses for a null AssySetupName.
		/// </summary>
		public int doUpdateToolSetupAdditionals( CommandContext ctx, string ElementPath, string ComponentID, string InstanceName, string ProcessName, string MachineName, string ProgramName, string LayoutName, string AssignmentName, string Line, Dictionary<string, string> vals )
		{
			return doUpdateToolSetupAdditionals( ctx, ElementPath, ComponentID, InstanceName, string.Empty, ProcessName, MachineName, ProgramName, LayoutName, AssignmentName, Line, vals );
		}

		/// <summary>
		/// At least one of ElementPath and ComponentID must be non-null, and the instance, process,
		/// machine, program and layout names and vals are required. If ComponentID ends up empty
		/// (for example "" with a null ElementPath), the inner method updates nothing and returns
		/// 0.
		/// </summary>
		public int doUpdateToolSetupAdditionals( CommandContext ctx, string ElementPath, string ComponentID, string InstanceName, string AssySetupName, string ProcessName, string MachineName, string ProgramName, string LayoutName, string AssignmentName, string Line, Dictionary<string, string> vals )
		{
			if ( ElementPath == null && ComponentID == null )
			{
				throw new System.ArgumentNullException( );
			}
			if ( null == InstanceName || null == ProcessName || null == MachineName || null == ProgramName || null == LayoutName || null == vals )
			{
				throw new System.ArgumentNullException( );
			}
			if ( null == AssySetupName )
			{
				AssySetupName = string.Empty;
			}
			if ( null == AssignmentName )
			{
				AssignmentName = string.Empty;
			}

			if ( String.IsNullOrEmpty( Line ) )
			{
				Line = PROGRAM_KEY_LINE_DEFAULT_VALUE;
			}

			// An empty ComponentID is looked up from ElementPath; any failure in that lookup is
			// rethrown as ApplicationException, with the original exception kept as
			// InnerException.
			if ( String.IsNullOrEmpty( ComponentID ) )
			{
				try
				{
					if ( ElementPath != null )
						ComponentID = FuncData.DBManager.GetServerHandlingComponent().FindComponentId( EntityKey.Empty, ElementPath, false );
				}
				catch ( System.Exception e )
				{
					throw new System.ApplicationException( "ElementPath must without servername.", e );
				}
			}

			// ProgramID is passed as null so that the inner method takes the key-set branch.
			return doUpdateToolSetupInner( null, ComponentID, InstanceName, AssySetupName, ProcessName, MachineName, ProgramName, LayoutName, AssignmentName, Line, vals );
		}

		/// <summary>
		/// Updates by program ID alone. All key-set arguments to the inner method are null, so no
		/// insert happens from here, and an unknown ID returns -1.
		/// </summary>
		public int doUpdateToolSetupAdditionals( CommandContext ctx, string ProgramID, Dictionary<string, string> vals )
		{
			if ( String.IsNullOrEmpty( ProgramID ) || null == vals )
			{
				throw new System.ArgumentNullException( );
			}

			return doUpdateToolSetupInner( ProgramID, null, null, null, null, null, null, null, null, null, vals );
		}

		/// <summary>
		/// Return values: -1 when a program ID matches no tool setup; 0 when the key set matches
		/// nothing and the component is absent; otherwise the count from the ToolSetup update or
		/// insert.
		/// </summary>
		private int doUpdateToolSetupInner( string ProgramID, string ComponentID, string InstanceName, string AssySetupName, string ProcessName, string MachineName, string ProgramName, string LayoutName, string AssignmentName, string Line, Dictionary<string, string> vals )
		{
			int retCount = 0;
			string componentId = null;
			string processId = null;
			string sequenceId = null;
			string nodeName = null;

			if ( !String.IsNullOrEmpty( ProgramID ) )
			{
				// Line is an out argument here, so the line stored for that program replaces the
				// one passed in.
				if ( GetTableKeysByProgramID( ProgramID, out componentId, out processId, out sequenceId, out nodeName, out Line ) )
				{
					// PartProcessing is updated first, keyed by component, process and sequence;
					// more than one row means the keys are not unique, and the exception prevents
					// the ToolSetup update.
					retCount = FuncData.DBManager.GetServerHandlingPartProcessing().UpdateByTableKeys( componentId, processId, sequenceId, vals );
					if ( retCount > 1 )
					{
						throw new System.ApplicationException( "PartProcessing Duplicated." );
					}

					// The ToolSetup update adds node name and line to the key, and its count
					// becomes the return value.
					retCount = FuncData.DBManager.GetServerHandlingToolSetup().DoUpdateToolSetupInner( null, componentId, processId, sequenceId, nodeName, Line, vals );

					if ( retCount > 1 )
					{
						throw new System.ApplicationException( "ToolSetup Duplicated." );
					}

					// Attributes are rebuilt for the component only after both tables have been
					// updated.
					ComDeleteInsertAttribute op = new ComDeleteInsertAttribute( FuncData );
					op.DeleteInsertAttribute( componentId );

					updateSemModelUpdateTimeProgram( ProgramID, componentId, InstanceName, AssySetupName, ProcessName, MachineName, ProgramName, LayoutName, AssignmentName, Line, vals );
				}
				else
				{
					// An unknown program ID changes no table and skips the attribute and
					// update-time steps.
					return -1;
				}
			}
			else
			{
				if ( !String.IsNullOrEmpty( ComponentID ) )
				{
					// The ID returned by GetRealId is used for every table key, while the
					// update-time step at the end receives ComponentID exactly as passed.
					string realComponentId = ComponentID.GetRealId();
					if ( GetTableKeysByProgramKeys( realComponentId, InstanceName, AssySetupName, ProcessName, MachineName, ProgramName, LayoutName, AssignmentName, Line, out processId, out sequenceId, out nodeName ) )
					{
						retCount = FuncData.DBManager.GetServerHandlingPartProcessing().UpdateByTableKeys( realComponentId, processId, sequenceId, vals );
						if ( retCount > 1 )
						{
							throw new System.ApplicationException( "PartProcessing Duplicated." );
						}

						retCount = FuncData.DBManager.GetServerHandlingToolSetup().DoUpdateToolSetupInner( null, realComponentId, processId, sequenceId, nodeName, Line, vals );
						if ( retCount > 1 )
						{
							throw new System.ApplicationException( "ToolSetup Duplicated." );
						}
					}
					else
					{
						// With no matching program, a new one is inserted only if the component
						// exists; otherwise retCount stays 0.
						if ( IsExistComponent( realComponentId ) )
						{
							retCount = InsertProgram( realComponentId, InstanceName, AssySetupName, ProcessName, MachineName, ProgramName, LayoutName, AssignmentName, Line, vals );
						}
					}

					// Runs in every case of the key-set branch: after an update, after an insert,
					// and when nothing was found.
					ComDeleteInsertAttribute dInsAttr = new ComDeleteInsertAttribute( FuncData );
					dInsAttr.DeleteInsertAttribute( realComponentId );

					// ProgramID is null on this path, so updateSemModelUpdateTimeProgram first
					// converts the key set into a program ID.
					updateSemModelUpdateTimeProgram( ProgramID, ComponentID, InstanceName, AssySetupName, ProcessName, MachineName, ProgramName, LayoutName, AssignmentName, Line, vals );
				}
			}

			return retCount;
		}

		/// <summary>
		/// ProgramIDからテーブルキー項目を取得
		/// </summary>
		/// <param name="programID"></param>
		/// <param name="componentID"></param>
		/// <param name="processID"></param>
		/// <param name="sequenceID"></param>
		/// <param name="nodeName"></param>
		private bool GetTableKeysByProgramID( string programID, out string componentID, out string processID, out string sequenceID, out string nodeName, out string line )
		{
			// Every out value starts as null, so a false return leaves all of them null. True
			// needs the result to contain all five keys; a partial result counts as not found.
			componentID = null;
			processID = null;
			sequenceID = null;
			nodeName = null;
			line = null;

			FuncIsExistToolSetupByProgramId fToolSetup = new FuncIsExistToolSetupByProgramId( FuncData );
			if ( !String.IsNullOrEmpty( programID ) )
			{
				IDictionary<string, string> retDic = fToolSetup.selectToolSetupByProgramId( programID );
				if ( retDic.ContainsKey( "ComponentID" ) && retDic.ContainsKey( "ProcessID" ) && retDic.ContainsKey( "SequenceID" ) && retDic.ContainsKey( "NodeName" ) && retDic.ContainsKey( "Line" ) )
				{
					componentID = retDic["ComponentID"];
					processID = retDic["ProcessID"];
					sequenceID = retDic["SequenceID"];
					nodeName = retDic["NodeName"];
					line = retDic["Line"];
					return true;
				}
			}

			return false;
		}
		/// <summary>
		/// プログラムキー情報からテーブルキー項目を取得
		/// </summary>
		/// <param name="componentID"></param>
		/// <param name="instanceName"></param>
		/// <param name="assySetupName"></param>
		/// <param name="processName"></param>
		/// <param name="machineName"></param>
		/// <param name="programName"></param>
		/// <param name="layoutName"></param>
		/// <param name="assignmentName"></param>
		/// <param name="line"></param>
		/// <param name="processID"></param>
		/// <param name="sequenceID"></param>
		/// <param name="nodeName"></param>
		private bool GetTableKeysByProgramKeys( string componentID,
				string instanceName, string assySetupName, string processName,
				string machineName, string programName, string layoutName,
				string assignmentName, string line,
			out string processID, out string sequenceID, out string nodeName
		)
		{
			// Same pattern as GetTableKeysByProgramID, looked up by the full key set instead.
			// ComponentID must be present in the result, but its value is not taken, and an empty
			// componentID returns false without a lookup.
			processID = null;
			sequenceID = null;
			nodeName = null;

			FuncIsExistToolSetupByProgramId fToolSetup = new FuncIsExistToolSetupByProgramId( FuncData );
			if ( !String.IsNullOrEmpty( componentID ) )
			{
				IDictionary<string, string> retDic = fToolSetup.selectToolSetupByProgramKeys(
					componentID, instanceName, assySetupName, processName, machineName, programName, layoutName, assignmentName, line );
				if ( retDic.ContainsKey( "ComponentID" ) && retDic.ContainsKey( "ProcessID" ) && retDic.ContainsKey( "SequenceID" ) && retDic.ContainsKey( "NodeName" ) )
				{
					processID = retDic["ProcessID"];
					sequenceID = retDic["SequenceID"];
					nodeName = retDic["NodeName"];
					return true;
				}
			}

			return false;
		}

		private bool IsExistComponent( string componentID )
		{
			// ComponentIDからGUIDを取り除く
			string realcomponentID = componentID.GetRealId();
			// A missing component handler raises a bare Exception; the same check appears in
			// GetComponentType.
			var dbComponent = FuncData.DBManager.GetServerHandlingComponent();
			if ( dbComponent == null )
			{
				throw new System.Exception();
			}

			return dbComponent.IsExistComponent( realcomponentID );
		}

		/// <summary>
		/// Used by InsertProcessInstance to choose default column values for the new row.
		/// </summary>
		private string GetComponentType( string componentID )
		{
			// ComponentIDからGUIDを取り除く
			string realcomponentID = componentID.GetRealId();
			var dbComponent = FuncData.DBManager.GetServerHandlingComponent();
			if ( dbComponent == null )
			{
				throw new System.Exception();
			}

			return dbComponent.GetComponentType( realcomponentID );
		}

		/// <summary>
		/// Program追加が必要となるacapの新規データの挿入処理
		/// </summary>
		/// <returns>正常時：挿入した件数</returns>
		public int InsertProgram( string componentID, string instanceName, string assySetupName,
			string processName, string machineName, string programName, string layoutName,
			string assignmentName, string line, Dictionary<string, string> vals )
		{
			// ① ProcessInstance テーブルの登録処理
			// ProcessIDを取得（なければ登録）
			string processId = GetProcessID( componentID, instanceName );
			// An empty process ID means no ProcessInstance row exists for this component and
			// instance name, so a new ID is created and its row inserted before PartProcessing
			// refers to it.
			if ( string.IsNullOrEmpty( processId ) )
			{
				processId = PIOperatorUtil.CreateInstanceID();
				InsertProcessInstance( componentID, processId, instanceName );
			}

			// ② PartProcessing テーブルの登録処理
			// SequenceIDを取得（なければ登録）
			string sequenceId = GetSequenceID( componentID, processId, assySetupName, processName, machineName );
			// Same pattern for PartProcessing: a sequence ID is reused when a row matches the
			// assembly setup, process and machine names, and otherwise a new row is inserted under
			// the process ID from the step above.
			if ( string.IsNullOrEmpty( sequenceId ) )
			{
				if ( this.IsCreateSequenceID )
					sequenceId = CreateSequenceID( componentID, processId );
				else
					sequenceId = vals["SequenceID"];

				InsertPartProcessing( componentID, processId, sequenceId,
				  assySetupName, processName, machineName, vals );
			}

			// ③ ToolSetup テーブルの登録処理
			// NodeNameを取得（なければ登録）
			var node_name = string.Empty;
			// A NodeName given in vals is reused; a missing or empty one is replaced by a
			// generated unique name for this component, process and sequence.
			if ( vals.ContainsKey("NodeName") )
                node_name = vals["NodeName"];
			if ( string.IsNullOrEmpty(node_name) ) {
				node_name = CreateNodeName( componentID, processId, sequenceId );
            }
			// The returned count comes from the ToolSetup insert alone.
			return InsertToolSetup( componentID, processId, sequenceId, node_name, programName,
			  layoutName, assignmentName, line, vals );
		}

		private string GetProcessID( string componentID, string instanceName )
		{
			ComUpdateInsertProcessInfo ComProcInfo = new ComUpdateInsertProcessInfo( FuncData );
			return ComProcInfo.GetPIProcessID( null, componentID, instanceName );
		}

		private int InsertProcessInstance( string componentID, string processID, string instanceName )
		{
			string componentType = GetComponentType( componentID );

			Dictionary<string, object> pIProcessInfoItems = new Dictionary<string, object>();
			pIProcessInfoItems.Add( "ComponentID", componentID );
			pIProcessInfoItems.Add( "ProcessID", processID );
			pIProcessInfoItems.Add( "InstanceName", instanceName );
			pIProcessInfoItems.Add( "InstanceComment", string.Empty );
			pIProcessInfoItems.Add( "MergedUnfold", string.Empty );
			pIProcessInfoItems.Add( "SizeX", string.Empty );
			pIProcessInfoItems.Add( "SizeY", string.Empty );
			// A case-insensitive match on WELD-TP stores null in LineCount, FormingUp,
			// FormingDown, ExtUp and ExtDown; any other type stores "0" in all five.
			if ( string.Compare( "WELD-TP", componentType, true ) == 0 )
			{
				pIProcessInfoItems.Add( "LineCount", null );
				pIProcessInfoItems.Add( "FormingUp", null );
				pIProcessInfoItems.Add( "FormingDown", null );
				pIProcessInfoItems.Add( "ExtUp", null );
				pIProcessInfoItems.Add( "ExtDown", null );
			}
			else
			{
				pIProcessInfoItems.Add( "LineCount", "0" );
				pIProcessInfoItems.Add( "FormingUp", "0" );
				pIProcessInfoItems.Add( "FormingDown", "0" );
				pIProcessInfoItems.Add( "ExtUp", "0" );
				pIProcessInfoItems.Add( "ExtDown", "0" );
			}
			pIProcessInfoItems.Add( "AvoidBendDeformation", string.Empty );
			pIProcessInfoItems.Add( "Quality", string.Empty );
			pIProcessInfoItems.Add( "Specification", string.Empty );
			pIProcessInfoItems.Add( "Rotation", string.Empty );
			pIProcessInfoItems.Add( "ThreeZT", string.Empty );
			pIProcessInfoItems.Add( "CurrentInstanceFlg", string.Empty );

			ComUpdateInsertProcessInfo ComProcInfo = new ComUpdateInsertProcessInfo( FuncData );
			return ComProcInfo.doInsert( null, "ProcessInstance", pIProcessInfoItems );
		}

		private string GetSequenceID( string componentID, string processID, string assySetupName, string processName, string machineName )
		{
			ComUpdateInsertProcessInfo ComProcInfo = new ComUpdateInsertProcessInfo( FuncData );
			return ComProcInfo.GetPISequenceID( null, componentID, processID, assySetupName, processName, machineName );
		}

		private string CreateSequenceID( string componentID, string processID )
		{
			FuncGetUniqueSequenceId ComGetNewSeqID = new FuncGetUniqueSequenceId( FuncData );
			return ComGetNewSeqID.GetUniqueSequenceId( null, componentID, processID );
		}

		private int InsertPartProcessing( string componentId, string processId, string sequenceId,
			string assySetupName, string processName, string machineName, Dictionary<string, string> vals )
		{
			string process_type = null;
			long selsavik_type = 0;
			string process_comment = string.Empty;
			string data_type = string.Empty;
			string laser_material_name = string.Empty;

			// Keys are matched case-insensitively. An unparsable SelsavikType stays 0 because
			// TryParse writes 0 on failure. ProcessType stays null when absent, while the text
			// fields default to empty.
			foreach ( var kvp in vals )
			{
				if ( string.Compare( kvp.Key, "ProcessType", true ) == 0 )
				{
					process_type = kvp.Value;
				}
				if ( string.Compare( kvp.Key, "SelsavikType", true ) == 0 )
				{
					long.TryParse( kvp.Value, out selsavik_type );
				}
				if ( string.Compare( kvp.Key, "ProcessComment", true ) == 0 )
				{
					process_comment = kvp.Value;
				}
				if ( string.Compare( kvp.Key, "DataType", true ) == 0 )
				{
					data_type = kvp.Value;
				}
				if ( string.Compare( kvp.Key, "LaserMaterialName", true ) == 0 )
				{
					laser_material_name = kvp.Value;
				}
			}

			Dictionary<string, object> partProcessingItems = new Dictionary<string, object>();
			partProcessingItems.Add( "ComponentID", componentId );
			partProcessingItems.Add( "ProcessID", processId );
			partProcessingItems.Add( "SequenceID", sequenceId );
			// Category receives the process name as well as ProcessName.
			partProcessingItems.Add( "Category", processName );
			partProcessingItems.Add( "ProcessComment", process_comment );
			partProcessingItems.Add( "AssySetupName", assySetupName );
			partProcessingItems.Add( "ProcessName", processName );
			partProcessingItems.Add( "MachineName", machineName );
			partProcessingItems.Add( "ProcessType", process_type );
			partProcessingItems.Add( "DataType", data_type );
			partProcessingItems.Add( "LaserMaterialName", laser_material_name );
			partProcessingItems.Add( "SelsavikType", selsavik_type );

			ComUpdateInsertProcessInfo ComProcInfo = new ComUpdateInsertProcessInfo( FuncData );
			return ComProcInfo.doInsert( null, "PartProcessing", partProcessingItems );
		}

		private string CreateNodeName( string componentID, string processID, string sequenceID )
		{
			FuncGetUniqueNodeName ComGetNewNodeName = new FuncGetUniqueNodeName( FuncData );
			return ComGetNewNodeName.GetUniqueNodeName( null, componentID, processID, sequenceID );
		}

		private int InsertToolSetup( string componentID, string processID,
			string sequenceID, string nodeName, string programName,
			string layoutName, string assignmentName, string line,
			Dictionary<string, string> vals
		)
		{
			#region "需要項目"
			string sMaterialSizeX = string.Empty;
			string sMaterialSizeY = string.Empty;
			string sProgramComment = string.Empty;
			string sMaterialName = string.Empty;
			var ProcessTimeInSecondsIsOk = false;
			long lProcessTimeInSeconds = 0;
			var SetupNumberIsOk = false;
			long lSetupNumber = 0;
			string sPunchName = string.Empty;
			string sDieName = string.Empty;
			var lSetupFlgIsOk = false;
			long lSetupFlg = 0;
			string sStatus = string.Empty;
			// Both timestamps default to the current local time when vals leaves them out or
			// empty.
			DateTime creationTime = DateTime.Now;
			DateTime updateTime = DateTime.Now;
			string materialCode = string.Empty;
			string generator = string.Empty;
			string isMultiToolSetups = string.Empty;
			string obverse = string.Empty;
			string rotationAngle = string.Empty;
			#endregion

			#region "登録項目分解処理"
			// An else-if chain, so each entry sets at most one field; keys are compared
			// case-insensitively.
			foreach ( var kvp in vals )
			{
				if ( string.Compare( kvp.Key, "MaterialSizeX", true ) == 0 )
				{
					sMaterialSizeX = kvp.Value;
				}
				else if ( string.Compare( kvp.Key, "MaterialSizeY", true ) == 0 )
				{
					sMaterialSizeY = kvp.Value;
				}
				else if ( string.Compare( kvp.Key, "ProgramComment", true ) == 0 )
				{
					sProgramComment = kvp.Value;
				}
				else if ( string.Compare( kvp.Key, "MaterialName", true ) == 0 )
				{
					sMaterialName = kvp.Value;
				}
				else if ( string.Compare( kvp.Key, "ProcessTimeInSeconds", true ) == 0 )
				{
					double process_time = 0;
					// The cast truncates fractional seconds toward zero, so "12.9" becomes 12.
					// Text that does not parse leaves the flag false, and the column is then left
					// out of the insert.
					if ( double.TryParse( kvp.Value, out process_time ) )
					{
						lProcessTimeInSeconds = (long)process_time;
						ProcessTimeInSecondsIsOk = true;
					}
				}
				else if ( string.Compare( kvp.Key, "SetupNumber", true ) == 0 )
				{
					if ( long.TryParse( kvp.Value, out lSetupNumber ) )
					{
						SetupNumberIsOk = true;
					}
				}
				else if ( string.Compare( kvp.Key, "PunchName", true ) == 0 )
				{
					sPunchName = kvp.Value;
				}
				else if ( string.Compare( kvp.Key, "DieName", true ) == 0 )
				{
					sDieName = kvp.Value;
				}
				else if ( string.Compare( kvp.Key, "SetupFlg", true ) == 0 )
				{
					if ( long.TryParse( kvp.Value, out lSetupFlg ) )
					{
						lSetupFlgIsOk = true;
					}
				}
				else if ( string.Compare( kvp.Key, "ProcessStatus", true ) == 0 )
				{
					sStatus = kvp.Value;
				}
				else if ( string.Compare( kvp.Key, "CreationTime", true ) == 0 )
				{
					if ( !string.IsNullOrEmpty( kvp.Value ) )
						DateTime.TryParse( kvp.Value, out creationTime );
				}
				else if ( string.Compare( kvp.Key, "UpdateTime", true ) == 0 )
				{
					if ( !string.IsNullOrEmpty( kvp.Value ) )
						DateTime.TryParse( kvp.Value, out updateTime );
				}
				else if ( string.Compare( kvp.Key, "MaterialCode", true ) == 0 )
				{
					materialCode = kvp.Value;
				}
				else if ( string.Compare( kvp.Key, "Generator", true ) == 0 )
				{
					generator = kvp.Value;
				}
				else if ( string.Compare( kvp.Key, "IsMultiToolSetups", true ) == 0 )
				{
					isMultiToolSetups = kvp.Value;
				}
				else if ( string.Compare( kvp.Key, "Obverse", true ) == 0 )
				{
					obverse = kvp.Value;
				}
				else if ( string.Compare( kvp.Key, "RotationAngle", true ) == 0 )
				{
					rotationAngle = kvp.Value;
				}
			}
			#endregion

			#region "各Tableへの登録処理"
			Dictionary<string, object> toolSetupItems = new Dictionary<string, object>();
			toolSetupItems.Add( "ComponentID", componentID );
			toolSetupItems.Add( "ProcessID", processID );
			toolSetupItems.Add( "SequenceID", sequenceID );
			toolSetupItems.Add( "NodeName", nodeName );
			toolSetupItems.Add( "Line", line );
			// ProcessTimeInSeconds, SetupNumber, MaterialCode and SetupFlg are added only when
			// their text parsed, so an absent or bad value omits the column instead of writing 0.
			if ( ProcessTimeInSecondsIsOk )
				toolSetupItems.Add( "ProcessTimeInSeconds", lProcessTimeInSeconds );
			toolSetupItems.Add( "Generator", generator );
			toolSetupItems.Add( "IsMultiToolSetups", isMultiToolSetups );
			toolSetupItems.Add( "LayoutName", layoutName );
			toolSetupItems.Add( "ProgramName", programName );
			toolSetupItems.Add( "CreationTime", creationTime );
			toolSetupItems.Add( "UpdateTime", updateTime );
			toolSetupItems.Add( "ProcessStatus", sStatus );
			toolSetupItems.Add( "ProgramID", string.Empty );
			toolSetupItems.Add( "PunchName", sPunchName );
			toolSetupItems.Add( "DieName", sDieName );
			if ( SetupNumberIsOk )
				toolSetupItems.Add( "SetupNumber", lSetupNumber );
			toolSetupItems.Add( "MaterialSizeX", sMaterialSizeX );
			toolSetupItems.Add( "MaterialSizeY", sMaterialSizeY );
			toolSetupItems.Add( "ProgramComment", sProgramComment );
			toolSetupItems.Add( "MaterialName", sMaterialName );
			long lMaterialCode;
			if ( !string.IsNullOrEmpty( materialCode ) && long.TryParse( materialCode, out lMaterialCode ) )
				toolSetupItems.Add( "MaterialCode", lMaterialCode );
			if ( lSetupFlgIsOk )
				toolSetupItems.Add( "SetupFlg", lSetupFlg );
			toolSetupItems.Add( "Obverse", obverse );
			toolSetupItems.Add( "RotationAngle", rotationAngle );

			// These three are copied as raw strings only when present, matched by the dictionary's
			// own key comparison rather than the case-insensitive Compare used above.
			if ( vals.ContainsKey( "ProgramStatus" ) )
			{
				toolSetupItems.Add( "ProgramStatus", vals["ProgramStatus"] );
			}
			if ( vals.ContainsKey( "AssignmentAngle" ) )
			{
				toolSetupItems.Add( "AssignmentAngle", vals["AssignmentAngle"] );
			}
			if ( vals.ContainsKey( "ProgramDisabled" ) )
			{
				toolSetupItems.Add( "ProgramDisabled", vals["ProgramDisabled"] );
			}

			ComUpdateInsertProcessInfo ComProcInfo = new ComUpdateInsertProcessInfo( FuncData );
			return ComProcInfo.doInsert( null, "ToolSetup", toolSetupItems );
			#endregion
		}

		/// <summary>
		/// Returns 0 and changes nothing in these cases: ProgramUpdatetime is absent or does not
		/// match the pattern, the component is missing or in the recycler, or no program ID can be
		/// found. Otherwise it returns the delete or update count, which is 0 after an insert.
		/// </summary>
		private int updateSemModelUpdateTimeProgram( string programId, string componentId,
			string instanceName, string assySetupName, string processName,
			string machineName, string programName, string layoutName,
			string assignmentName, string line, Dictionary<string, string> vals
		)
		{
			string tmpStr = string.Empty;
			DateTime programUpdateTime = DateTime.MinValue;

			// ProgramUpdatetime は"必須項目"ではないので、vals に存在しない場合もあり得る
			if ( !vals.TryGetValue( "ProgramUpdatetime", out tmpStr ) )
			{
				return 0;
			}

			// An empty value leaves programUpdateTime at MinValue, which further down means the
			// stored time is deleted.
			if ( !string.IsNullOrEmpty( tmpStr ) )
			{
				// A CultureInfo built from an empty name is the invariant culture, whose universal
				// sortable pattern is yyyy'-'MM'-'dd HH':'mm':'ss'Z'; any other layout is
				// rejected.
				DateTimeFormatInfo invariantFormat = new CultureInfo( "", true ).DateTimeFormat;
				if ( !DateTime.TryParseExact( tmpStr, invariantFormat.UniversalSortableDateTimePattern,
						invariantFormat, DateTimeStyles.None, out programUpdateTime ) )
				{
					return 0;
				}
			}

			bool bIsExist = false;
			bool bIsUnderRecycler = false;
			ComIsComponentUnderRecycler ComIsComUnderRecylcer = new ComIsComponentUnderRecycler( FuncData );
			// Update times are stored only for a component that exists and is not in the recycler.
			ComIsComUnderRecylcer.IsComponentUnderRecycler( componentId, out bIsExist, out bIsUnderRecycler );
			if ( !bIsExist || bIsUnderRecycler )
			{
				return 0;
			}

			// On the key-set path no program ID is known yet, so it is derived from the keys; if
			// none is found, nothing is stored.
			if ( string.IsNullOrEmpty( programId ) )
			{
				ComChangeProgramKeysToProgramId op = new ComChangeProgramKeysToProgramId( FuncData );
				var programKey = new ProgramKeys( string.Empty, componentId, instanceName,
					processName, machineName, programName,
					layoutName, assignmentName, line );
				op.changeProgramKeysToProgramId( programKey, assySetupName, out programId );
				if ( string.IsNullOrEmpty( programId ) )
				{
					return 0;
				}
			}

			IDbSemModelUpdateTime DbSemModelUpdateTimeMgr = FuncData.DBManager.GetServerHandlingSemModelUpdateTime();
			int rtnCount = 0;

			// データ無しを表すnullの場合、"ProgramUpdateTime"のデータがあれば削除
			if ( programUpdateTime == DateTime.MinValue )
			{
				// MinValue here can only come from an empty ProgramUpdatetime, because a failed
				// parse has already returned.
				rtnCount = DbSemModelUpdateTimeMgr.Delete( programId );
			}
			else
			{
				// "ProgramUpdateTime"のデータがあれば更新
				rtnCount = DbSemModelUpdateTimeMgr.UpdateProgram( programId, programUpdateTime );
				// A zero update count means no row exists yet for this program, so one is
				// inserted; the insert's count is not returned.
				if ( rtnCount == 0 )
				{
					// "ProgramUpdateTime"のデータがなければ登録
					DbSemModelUpdateTimeMgr.InsertProgram( programId, programUpdateTime );
				}
			}
			return rtnCount;
		}
	}
}
