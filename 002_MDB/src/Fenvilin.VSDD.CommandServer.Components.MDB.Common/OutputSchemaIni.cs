/*
 * Writes a fixed schema.ini text into a given folder. That text describes the tab-delimited .csv
 * files kept in the folder, so they can be read as tables with known column names and types. All
 * of the text lives in one constant, and the class keeps no state between calls. Output makes sure
 * the folder exists, then creates or overwrites the file and writes the constant through a stream
 * writer. Every call therefore leaves the same file content in the folder.
 */
using System.IO;

namespace Fenvilin.VSDD.CommandServer.Components.MDB.Common {

    /// <summary>
    /// フォルダへschema.ini生成
    /// </summary>
    internal static class OutputSchemaIni {
        /// <summary>schema.iniファイル名</summary>
        internal const string FileNameSchema = "schema.ini";
        /// <summary>
        /// Each bracketed heading names a .csv file in the same folder, and the lines under it
        /// describe that file. ColNameHeader=False makes the first row data, not column names, and
        /// Format=TabDelimited splits fields on tabs. Each ColN=Name Type line names and types
        /// column N, with Width as the most characters a Char column holds. For example, an
        /// Attributes.csv row is read as OwnerID (up to 36 characters), SchemaAttributeNo (integer)
        /// and AttributeValue (up to 255 characters). Columns are matched by position, so a changed
        /// .csv layout needs its section changed here.
        /// </summary>
        private const string MdbTableConfigration = @"
[Attributes.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=OwnerID Char Width 36
Col2=SchemaAttributeNo Integer
Col3=AttributeValue Char Width 255
[ComponentLock.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=ComponentID Char Width 36
Col2=Name Char Width 255
Col3=Type Char Width 64
Col4=ComputerName Char Width 255
Col5=UserName Char Width 255
Col6=CreationTime Date
Col7=ApplicationName Char Width 255
Col8=DisplayName Char Width 255
Col10=LockType Integer
[ComponentPaths.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=LeafID Char Width 36
Col2=Hop Short
Col3=NodeID Char Width 36
[Components.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=ComponentID Char Width 36
Col2=ParentID Char Width 36
Col3=Name Char Width 255
Col4=Type Char Width 64
Col5=Uses Char Width 64
Col6=Comment Char Width 255
Col7=CreationTime Date
Col8=LastWriteTime Date
Col9=withSEM Char Width 1
Col10=withBlankLaser Char Width 1
Col11=withBlankPunch Char Width 1
Col12=withBlankPunchLaser Char Width 1
Col13=withBend Char Width 1
Col14=withWeld Char Width 1
Col15=withAttach Char Width 1
Col16=withOrthographic Char Width 1
Col17=withDrawing Char Width 1
Col18=withAssembly Char Width 1
Col19=FastenerTotal Integer
Col20=withBMF Char Width 1
Col21=withIGA Char Width 1
Col22=RelatedID Char Width 36
Col23=RecycleBinFlg Integer
Col24=DisableProcessing Integer
Col25=Material Char Width 255
Col26=Thickness Char Width 255
Col27=MaterialName Char Width 255
Col28=OpenX Char Width 255
Col29=OpenY Char Width 255
Col30=MaterialSizeX Char Width 255
Col31=MaterialSizeY Char Width 255
Col32=MachineName Char Width 255
Col33=Status Char Width 255
Col34=DueTime Char Width 255
Col35=StartTime Char Width 255
Col36=EndTime Char Width 255
Col37=ProcessTimeInSeconds Char Width 255
Col38=ProcessStatus Char Width 255
Col39=LayoutName Char Width 255
Col40=PunchName Char Width 255
Col41=DieName Char Width 255
Col42=SetupNumber Char Width 255
Col43=DirectModeType Char Width 255
Col44=Quantity Char Width 255
Col45=SelsavikType Char Width 255
Col46=ProcessType Char Width 255
Col47=MaterialCode Char Width 255
Col48=SetupFlg Char Width 255
Col49=Rotation Char Width 255
Col50=Line Char Width 255
Col51=Obverse Char Width 255
Col52=RotationAngle Char Width 255
Col53=ExistSYPK Char Width 255
Col54=NumberReferenced Integer
Col55=CustomerName Char Width 255
Col56=AssySizeX Char Width 128
Col57=AssySizeY Char Width 128
Col58=AssySizeZ Char Width 128
Col59=ApplicationVersion Char Width 20
[Documents.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=DocumentID Char Width 36
Col2=OwnerID Char Width 36
Col3=Name Char Width 255
Col4=Type Char Width 64
Col5=Comment Char Width 255
Col6=CreationTime Date
Col7=LastWriteTime Date
[FileTypes.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=FileTypeNo Char Width 64
Col2=FileTypeDescription Char Width 255
[FolderPaths.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=LeafID Char Width 36
Col2=Hop Short
Col3=NodeID Char Width 36
[Folders.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=FolderID Char Width 36
Col2=ParentID Char Width 36
Col3=Name Char Width 255
Col4=Type Char Width 64
Col5=Comment Char Width 255
Col6=CreationTime Date
Col7=LastWriteTime Date
[PartProcessing.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=ComponentID Char Width 36
Col2=ProcessID Char Width 36
Col3=SequenceID Char Width 12
Col4=Category Char Width 15
Col5=ProcessComment Char Width 128
Col6=MachineName Char Width 128
Col7=ProcessType Char Width 128
Col8=ProcessName Char Width 128
Col9=DataType Char Width 1
Col10=LaserMaterialName Char Width 64
Col11=AssySetupName Char Width 128
Col12=SelsavikType Integer
[ProcessInstance.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=ComponentID Char Width 36
Col2=ProcessID Char Width 36
Col3=InstanceName Char Width 128
Col4=InstanceComment Char Width 128
Col5=MergedUnfold Char Width 1
Col6=SizeX Char Width 32
Col7=SizeY Char Width 32
Col8=LineCount Integer
Col9=FormingUp Integer
Col10=FormingDown Integer
Col11=ExtUp Integer
Col12=ExtDown Integer
Col13=AvoidBendDeformation Char Width 8
Col14=Quality Char Width 16
Col15=Specification Char Width 16
Col16=Rotation Char Width 32
Col17=ThreeZT Char Width 1
Col18=CurrentInstanceFlg Char Width 1
[ScheduleData.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=ScheduleDataID Char Width 36
Col2=ScheduleID Char Width 36
Col3=ComponentID Char Width 36
Col4=ProgramID Char Width 36
Col5=ScheduleOrder Integer
Col6=MachineName Char Width 128
Col7=LayoutName Char Width 50
Col8=ProductionNumber Char Width 20
Col9=LotGroupNumber Char Width 20
Col10=LotNumber Char Width 20
Col11=ProductionQuantity Integer
Col12=DeliveryDate Date
Col13=ScheduledTime Integer
Col14=ScheduledStartTime Date
Col15=ScheduledEndTime Date
Col16=OperatingConditions Integer
Col17=StartTime Date
Col18=EndTime Date
Col19=NonDefectiveQuantity Integer
Col20=DefectiveQuantity Integer
Col21=CreationTime Date
Col22=LastWriteTime Date
Col23=DataName Char Width 255
Col24=SddScheduleOrder Integer
[Schedules.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=ScheduleID Char Width 36
Col2=FolderID Char Width 36
Col3=ScheduleName Char Width 20
Col4=WorkCenterNo Integer
Col5=WorkCenterName Char Width 40
Col6=MachineName Char Width 128
Col7=SelsavikType Integer
Col8=Category Char Width 15
Col9=Comment Char Width 255
Col10=TopDeliveryDate Date
Col11=OperatingConditions Integer
Col12=StartTime Date
Col13=EndTime Date
Col14=CreationTime Date
Col15=LastWriteTime Date
[Schemas.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=SchemaAttributeNo Integer
Col2=SchemaName Char Width 128
Col3=AttributeName Char Width 64
[ToolSetup.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=ComponentID Char Width 36
Col2=ProcessID Char Width 36
Col3=SequenceID Char Width 12
Col4=NodeName Char Width 128
Col5=ProcessTimeInSeconds Integer
Col6=Generator Char Width 128
Col7=IsMultiToolSetups Char Width 6
Col8=LayoutName Char Width 128
Col9=ProgramName Char Width 128
Col10=CreationTime Date
Col11=UpdateTime Date
Col12=ProcessStatus Char Width 6
Col13=ProgramID Char Width 36
Col14=PunchName Char Width 128
Col15=DieName Char Width 128
Col16=SetupNumber Integer
Col17=MaterialSizeX Char Width 128
Col18=MaterialSizeY Char Width 128
Col19=ProgramComment Char Width 255
Col20=MaterialName Char Width 255
Col21=AssignmentAngle Char Width 16
Col22=MaterialCode Integer
Col23=SetupFlg Integer
Col24=Line Char Width 6
Col25=Obverse Char Width 6
Col26=RotationAngle Char Width 16
Col27=ProgramDisabled Integer
Col28=ProgramStatus Integer
[ComponentReference.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=ComponentID Char Width 36
Col2=ReferenceComponentID Char Width 36
Col3=Quantity Integer
[TubeInfo.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=ComponentID Char Width 36
Col2=PipeType Long
Col3=PipeLength Double
Col4=PipeWidth Double
Col5=PipeHeight Double
Col6=PipeR1 Double
Col7=PipeR2 Double
Col8=CadType Long
Col9=IsInner Byte
Col10=IsAttribute Byte
Col11=UseAttribute Byte
Col12=EnableRotate Byte
Col13=EnableFlip Byte
Col14=IsSeamLine Byte
[SemModelUpdateTime.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=ComponentID Char Width 36
Col2=FlatLayout Date
Col3=MergedUnfold Date
Col4=Program Date
[SheetPartReference.csv]
ColNameHeader=False
CharacterSet=1200
Format=TabDelimited
Col1=SheetID Char Width 36
Col2=ComponentID Char Width 36
Col3=DataName Char Width 36
Col4=Program Char Width 36
Col5=Quantity Long
Col6=MergedUnfoldDate Date
Col7=ProgramUpdateDate Date
Col8=MachineName Char Width 128
Col9=vSDDFlg Long
Col10=ServerName Char width 128
";

        /// <summary>
        /// schema.iniをフォルダへ出力する
        /// </summary>
        internal static void Output(string path) {
            // A null path passes this check, because Exists returns false for null, and then
            // CreateDirectory throws ArgumentNullException.
            if (!Directory.Exists(path)) {
                // CreateDirectory also builds any missing parent folders, so a nested path that
                // does not exist yet works in one call.
                Directory.CreateDirectory(path);
            }
            // File.Create truncates an existing schema.ini, so earlier content, including any hand
            // edits, is replaced rather than appended to. The file is opened without sharing, so
            // it throws an IOException if another process holds it open.
            using (FileStream fs = File.Create(Path.Combine(path, FileNameSchema))) {
                // The writer wraps the open stream with its default encoding, UTF-8 without a byte
                // order mark. It buffers text until it is flushed.
                StreamWriter sw = new StreamWriter(fs);
                // The whole constant is written in one call, so the file ends up holding exactly
                // that text. This includes the leading line break and the source's own line
                // endings.
                sw.Write(MdbTableConfigration);
                // Closing the writer flushes its buffer into the stream and closes the stream too.
                // The using block only disposes the stream, not the writer, so without this line
                // the buffered text would never reach the file.
                sw.Close();
                // By this point the writer has already closed the stream, so this call and the
                // dispose at the end of the using block add nothing. If Write throws, the writer
                // is never closed, but the using block still releases the file handle, leaving
                // whatever had been flushed.
                fs.Close();
            }

        }

    }
}
