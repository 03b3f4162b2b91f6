-- =============================================================================
-- vSDD データベース スキーマ (SQL Server / DbTypeName=SqlServer)
--
-- SqlServerHandling の各ハンドラ (SqlServerFolder, SqlServerComponent, ...) が
-- 読み書きするテーブルのみを定義する。列の並びと型は MDB→SQL Server 移行用の
-- schema.ini (Common/OutputSchemaIni.cs) に合わせている。
-- 列リストなしの INSERT (Attributes, ComponentReference, TubeInfo,
-- SheetPartReference) があるため、これらの列順は変更しないこと。
--
-- 制約:
--   PRIMARY KEY : 各 ID 列。ComponentReference は重複登録時のエラー 2627 を
--                 コードが捕捉して更新に切り替えるため複合キー。
--   UNIQUE      : Folders(ParentID, Name)。一意インデックス: Components(ParentID, Name, Type)。
--                 移動・コピー時の名前重複をコードがエラー 2601 で判定する。
--
-- 末尾で、コードが存在を前提とする行を登録する:
--   ・ゴミ箱フォルダ RECYCLER (FolderID '1f')
--   ・スケジュールフォルダ / 曲げスケジュールフォルダ
--   ・属性スキーマ (Schemas)
--   ルートフォルダは行を持たない (FolderID = '' として扱われ、
--   最上位フォルダの ParentID が '' になる)。
-- =============================================================================

CREATE TABLE [dbo].[Folders] (
    FolderID        nvarchar(36)    NOT NULL,
    ParentID        nvarchar(36)    NULL,
    Name            nvarchar(255)   NOT NULL,
    Type            nvarchar(64)    NULL,
    Comment         nvarchar(255)   NULL,
    CreationTime    datetime        NULL,
    LastWriteTime   datetime        NULL,
    PRIMARY KEY (FolderID),
    UNIQUE (ParentID, Name)
);

CREATE TABLE [dbo].[FolderPaths] (
    LeafID          nvarchar(36)    NOT NULL,
    Hop             int             NOT NULL,
    NodeID          nvarchar(36)    NOT NULL
);

CREATE TABLE [dbo].[Components] (
    ComponentID         nvarchar(36)    NOT NULL,
    ParentID            nvarchar(36)    NOT NULL,
    Name                nvarchar(255)   NOT NULL,
    Type                nvarchar(64)    NOT NULL,
    Uses                nvarchar(64)    NULL,
    Comment             nvarchar(255)   NULL,
    CreationTime        datetime        NULL,
    LastWriteTime       datetime        NULL,
    withSEM             nvarchar(1)     NULL,
    withBlankLaser      nvarchar(1)     NULL,
    withBlankPunch      nvarchar(1)     NULL,
    withBlankPunchLaser nvarchar(1)     NULL,
    withBend            nvarchar(1)     NULL,
    withWeld            nvarchar(1)     NULL,
    withAttach          nvarchar(1)     NULL,
    withOrthographic    nvarchar(1)     NULL,
    withDrawing         nvarchar(1)     NULL,
    withAssembly        nvarchar(1)     NULL,
    FastenerTotal       int             NULL,
    withBMF             nvarchar(1)     NULL,
    withIGA             nvarchar(1)     NULL,
    RelatedID           nvarchar(36)    NULL,
    RecycleBinFlg       int             NULL,
    DisableProcessing   int             NULL,
    -- 以下 Material～ExistSYPK は Schemas (Fenvilin.VSDD.Components.Component) の
    -- 属性名から空白を除いた列 (属性値の写し)
    Material            nvarchar(255)   NULL,
    Thickness           nvarchar(255)   NULL,
    MaterialName        nvarchar(255)   NULL,
    OpenX               nvarchar(255)   NULL,
    OpenY               nvarchar(255)   NULL,
    MaterialSizeX       nvarchar(255)   NULL,
    MaterialSizeY       nvarchar(255)   NULL,
    MachineName         nvarchar(255)   NULL,
    Status              nvarchar(255)   NULL,
    DueTime             nvarchar(255)   NULL,
    StartTime           nvarchar(255)   NULL,
    EndTime             nvarchar(255)   NULL,
    ProcessTimeInSeconds nvarchar(255)  NULL,
    ProcessStatus       nvarchar(255)   NULL,
    LayoutName          nvarchar(255)   NULL,
    PunchName           nvarchar(255)   NULL,
    DieName             nvarchar(255)   NULL,
    SetupNumber         nvarchar(255)   NULL,
    DirectModeType      nvarchar(255)   NULL,
    Quantity            nvarchar(255)   NULL,
    SelsavikType        nvarchar(255)   NULL,
    ProcessType         nvarchar(255)   NULL,
    MaterialCode        nvarchar(255)   NULL,
    SetupFlg            nvarchar(255)   NULL,
    Rotation            nvarchar(255)   NULL,
    Line                nvarchar(255)   NULL,
    Obverse             nvarchar(255)   NULL,
    RotationAngle       nvarchar(255)   NULL,
    ExistSYPK           nvarchar(255)   NULL,
    -- 登録時は指定されない。検索 SQL の IsTopComponent 判定 (NumberReferenced = 0) 用に 0 とする
    NumberReferenced    int             NULL DEFAULT 0,
    CustomerName        nvarchar(255)   NULL,
    AssySizeX           nvarchar(128)   NULL,
    AssySizeY           nvarchar(128)   NULL,
    AssySizeZ           nvarchar(128)   NULL,
    ApplicationVersion  nvarchar(20)    NULL,
    PRIMARY KEY (ComponentID)
);
CREATE UNIQUE INDEX IX_Components_Name ON [dbo].[Components] (ParentID, Name, Type);

CREATE TABLE [dbo].[ComponentPaths] (
    LeafID          nvarchar(36)    NOT NULL,
    Hop             int             NOT NULL,
    NodeID          nvarchar(36)    NOT NULL
);

CREATE TABLE [dbo].[Documents] (
    DocumentID      nvarchar(36)    NOT NULL,
    OwnerID         nvarchar(36)    NOT NULL,
    Name            nvarchar(255)   NOT NULL,
    Type            nvarchar(64)    NULL,
    Comment         nvarchar(255)   NULL,
    CreationTime    datetime        NULL,
    LastWriteTime   datetime        NULL,
    PRIMARY KEY (DocumentID)
);

CREATE TABLE [dbo].[Schemas] (
    SchemaAttributeNo   int             NOT NULL,
    SchemaName          nvarchar(128)   NOT NULL,
    AttributeName       nvarchar(64)    NOT NULL,
    PRIMARY KEY (SchemaAttributeNo)
);

CREATE TABLE [dbo].[Attributes] (
    OwnerID             nvarchar(36)    NOT NULL,
    SchemaAttributeNo   int             NOT NULL,
    AttributeValue      nvarchar(255)   NULL
);

CREATE TABLE [dbo].[ComponentLock] (
    ComponentID     nvarchar(36)    NOT NULL,
    Name            nvarchar(255)   NULL,
    Type            nvarchar(64)    NULL,
    ComputerName    nvarchar(255)   NULL,
    UserName        nvarchar(255)   NULL,
    CreationTime    datetime        NULL,
    ApplicationName nvarchar(255)   NULL,
    DisplayName     nvarchar(255)   NULL,
    LockType        int             NULL
);

CREATE TABLE [dbo].[ComponentReference] (
    ComponentID             nvarchar(36)    NOT NULL,
    ReferenceComponentID    nvarchar(36)    NOT NULL,
    Quantity                int             NULL,
    PRIMARY KEY (ComponentID, ReferenceComponentID)
);

CREATE TABLE [dbo].[ProcessInstance] (
    ComponentID             nvarchar(36)    NOT NULL,
    ProcessID               nvarchar(36)    NOT NULL,
    InstanceName            nvarchar(128)   NULL,
    InstanceComment         nvarchar(128)   NULL,
    MergedUnfold            nvarchar(1)     NULL,
    SizeX                   nvarchar(32)    NULL,
    SizeY                   nvarchar(32)    NULL,
    LineCount               int             NULL,
    FormingUp               int             NULL,
    FormingDown             int             NULL,
    ExtUp                   int             NULL,
    ExtDown                 int             NULL,
    AvoidBendDeformation    nvarchar(8)     NULL,
    Quality                 nvarchar(16)    NULL,
    Specification           nvarchar(16)    NULL,
    Rotation                nvarchar(32)    NULL,
    ThreeZT                 nvarchar(1)     NULL,
    CurrentInstanceFlg      nvarchar(1)     NULL
);

CREATE TABLE [dbo].[PartProcessing] (
    ComponentID         nvarchar(36)    NOT NULL,
    ProcessID           nvarchar(36)    NOT NULL,
    SequenceID          nvarchar(12)    NOT NULL,
    Category            nvarchar(15)    NULL,
    ProcessComment      nvarchar(128)   NULL,
    MachineName         nvarchar(128)   NULL,
    ProcessType         nvarchar(128)   NULL,
    ProcessName         nvarchar(128)   NULL,
    DataType            nvarchar(1)     NULL,
    LaserMaterialName   nvarchar(64)    NULL,
    AssySetupName       nvarchar(128)   NULL,
    SelsavikType        int             NULL
);

CREATE TABLE [dbo].[ToolSetup] (
    ComponentID             nvarchar(36)    NOT NULL,
    ProcessID               nvarchar(36)    NOT NULL,
    SequenceID              nvarchar(12)    NOT NULL,
    NodeName                nvarchar(128)   NULL,
    ProcessTimeInSeconds    int             NULL,
    Generator               nvarchar(128)   NULL,
    IsMultiToolSetups       nvarchar(6)     NULL,
    LayoutName              nvarchar(128)   NULL,
    ProgramName             nvarchar(128)   NULL,
    CreationTime            datetime        NULL,
    UpdateTime              datetime        NULL,
    ProcessStatus           nvarchar(6)     NULL,
    ProgramID               nvarchar(36)    NOT NULL,
    PunchName               nvarchar(128)   NULL,
    DieName                 nvarchar(128)   NULL,
    SetupNumber             int             NULL,
    MaterialSizeX           nvarchar(128)   NULL,
    MaterialSizeY           nvarchar(128)   NULL,
    ProgramComment          nvarchar(255)   NULL,
    MaterialName            nvarchar(255)   NULL,
    AssignmentAngle         nvarchar(16)    NULL,
    MaterialCode            int             NULL,
    SetupFlg                int             NULL,
    Line                    nvarchar(6)     NULL,
    Obverse                 nvarchar(6)     NULL,
    RotationAngle           nvarchar(16)    NULL,
    ProgramDisabled         int             NULL,
    ProgramStatus           int             NULL,
    PRIMARY KEY (ProgramID)
);

CREATE TABLE [dbo].[TubeInfo] (
    ComponentID     nvarchar(36)    NOT NULL,
    PipeType        int             NULL,
    PipeLength      float           NULL,
    PipeWidth       float           NULL,
    PipeHeight      float           NULL,
    PipeR1          float           NULL,
    PipeR2          float           NULL,
    CadType         int             NULL,
    IsInner         int             NULL,
    IsAttribute     int             NULL,
    UseAttribute    int             NULL,
    EnableRotate    int             NULL,
    EnableFlip      int             NULL,
    IsSeamLine      int             NULL
);

CREATE TABLE [dbo].[SemModelUpdateTime] (
    ComponentID     nvarchar(36)    NOT NULL,
    FlatLayout      datetime        NULL,
    MergedUnfold    datetime        NULL,
    Program         datetime        NULL
);

CREATE TABLE [dbo].[SheetPartReference] (
    SheetID             nvarchar(36)    NOT NULL,
    ComponentID         nvarchar(36)    NULL,
    DataName            nvarchar(36)    NULL,
    Program             nvarchar(36)    NULL,
    Quantity            int             NULL,
    MergedUnfoldDate    datetime        NULL,
    ProgramUpdateDate   datetime        NULL,
    MachineName         nvarchar(128)   NULL,
    vSDDFlg             int             NULL,
    ServerName          nvarchar(128)   NULL
);

CREATE TABLE [dbo].[Schedules] (
    ScheduleID          nvarchar(36)    NOT NULL,
    FolderID            nvarchar(36)    NULL,
    ScheduleName        nvarchar(20)    NULL,
    WorkCenterNo        int             NULL,
    WorkCenterName      nvarchar(40)    NULL,
    MachineName         nvarchar(128)   NULL,
    SelsavikType        int             NULL,
    Category            nvarchar(15)    NULL,
    Comment             nvarchar(255)   NULL,
    TopDeliveryDate     datetime        NULL,
    OperatingConditions int             NULL,
    StartTime           datetime        NULL,
    EndTime             datetime        NULL,
    CreationTime        datetime        NULL,
    LastWriteTime       datetime        NULL,
    PRIMARY KEY (ScheduleID)
);

CREATE TABLE [dbo].[ScheduleData] (
    ScheduleDataID          nvarchar(36)    NOT NULL,
    ScheduleID              nvarchar(36)    NULL,
    ComponentID             nvarchar(36)    NULL,
    ProgramID               nvarchar(36)    NULL,
    ScheduleOrder           int             NULL,
    MachineName             nvarchar(128)   NULL,
    LayoutName              nvarchar(50)    NULL,
    ProductionNumber        nvarchar(20)    NULL,
    LotGroupNumber          nvarchar(20)    NULL,
    LotNumber               nvarchar(20)    NULL,
    ProductionQuantity      int             NULL,
    DeliveryDate            datetime        NULL,
    ScheduledTime           int             NULL,
    ScheduledStartTime      datetime        NULL,
    ScheduledEndTime        datetime        NULL,
    OperatingConditions     int             NULL,
    StartTime               datetime        NULL,
    EndTime                 datetime        NULL,
    NonDefectiveQuantity    int             NULL,
    DefectiveQuantity       int             NULL,
    CreationTime            datetime        NULL,
    LastWriteTime           datetime        NULL,
    DataName                nvarchar(255)   NULL,
    SddScheduleOrder        int             NULL,
    PRIMARY KEY (ScheduleDataID)
);

-- -----------------------------------------------------------------------------
-- 特別フォルダ (Type 'SP'、ルート直下 ParentID '')。IdUtil の値と一致させること。
--   ゴミ箱            : FolderID '1f'                                名前 RECYCLER
--   スケジュール      : FolderID 'schedulellllllllllllllllllllllllf' 名前 = ID から末尾の f を除いたもの
--   曲げスケジュール  : FolderID 'scheduleBendllllllllllllllllllllf' 名前 = ID から末尾の f を除いたもの
--                       (SqlServerBackupRestore.UpdateBendingFolder と同じ行)
-- -----------------------------------------------------------------------------
INSERT INTO Folders (FolderID, ParentID, Name, Type, Comment, CreationTime, LastWriteTime)
VALUES ('1f', '', 'RECYCLER', 'SP', '', '2016/06/18 12:00:00', '2016/06/18 12:00:00');
INSERT INTO Folders (FolderID, ParentID, Name, Type, Comment, CreationTime, LastWriteTime)
VALUES ('schedulellllllllllllllllllllllllf', '', 'schedulellllllllllllllllllllllll', 'SP', '', '2016/06/18 12:00:00', '2016/06/18 12:00:00');
INSERT INTO Folders (FolderID, ParentID, Name, Type, Comment, CreationTime, LastWriteTime)
VALUES ('scheduleBendllllllllllllllllllllf', '', 'scheduleBendllllllllllllllllllll', 'SP', '', '2016/06/18 12:00:00', '2016/06/18 12:00:00');

INSERT INTO FolderPaths (LeafID, Hop, NodeID) VALUES ('1f', 0, '1f');
INSERT INTO FolderPaths (LeafID, Hop, NodeID) VALUES ('schedulellllllllllllllllllllllllf', 0, 'schedulellllllllllllllllllllllllf');
INSERT INTO FolderPaths (LeafID, Hop, NodeID) VALUES ('scheduleBendllllllllllllllllllllf', 0, 'scheduleBendllllllllllllllllllllf');

-- -----------------------------------------------------------------------------
-- 属性スキーマ。Attributes の登録は Schemas の行を引いて行うため、行が無い属性は
-- 登録できない (AttributeNotInSchemaException)。
--   1     : ゴミ箱内フォルダの削除元パス (FuncMoveToRecycleBin / FuncLoadRecycler)
--   2～26 : SQL 中の SchemaAttributeNo = n AS <列名> の対応
--   27～30: Components の列順 (Rotation の後) に従う。27 は Line
--           (SqlServerComponent.existRobotBendProgram)
-- 部品の属性名は空白を除くと Components の列名になる (UpdateAttributeValue)。
-- -----------------------------------------------------------------------------
INSERT INTO Schemas VALUES (1, 'Fenvilin.VSDD.Components.Folder', 'deletePath');
INSERT INTO Schemas VALUES (2, 'Fenvilin.VSDD.Components.Component', 'Material');
INSERT INTO Schemas VALUES (3, 'Fenvilin.VSDD.Components.Component', 'Thickness');
INSERT INTO Schemas VALUES (4, 'Fenvilin.VSDD.Components.Component', 'MaterialName');
INSERT INTO Schemas VALUES (5, 'Fenvilin.VSDD.Components.Component', 'Open X');
INSERT INTO Schemas VALUES (6, 'Fenvilin.VSDD.Components.Component', 'Open Y');
INSERT INTO Schemas VALUES (7, 'Fenvilin.VSDD.Components.Component', 'Material Size X');
INSERT INTO Schemas VALUES (8, 'Fenvilin.VSDD.Components.Component', 'Material Size Y');
INSERT INTO Schemas VALUES (9, 'Fenvilin.VSDD.Components.Component', 'MachineName');
INSERT INTO Schemas VALUES (10, 'Fenvilin.VSDD.Components.Component', 'Status');
INSERT INTO Schemas VALUES (11, 'Fenvilin.VSDD.Components.Component', 'DueTime');
INSERT INTO Schemas VALUES (12, 'Fenvilin.VSDD.Components.Component', 'StartTime');
INSERT INTO Schemas VALUES (13, 'Fenvilin.VSDD.Components.Component', 'EndTime');
INSERT INTO Schemas VALUES (14, 'Fenvilin.VSDD.Components.Component', 'ProcessTimeInSeconds');
INSERT INTO Schemas VALUES (15, 'Fenvilin.VSDD.Components.Component', 'ProcessStatus');
INSERT INTO Schemas VALUES (16, 'Fenvilin.VSDD.Components.Component', 'LayoutName');
INSERT INTO Schemas VALUES (17, 'Fenvilin.VSDD.Components.Component', 'PunchName');
INSERT INTO Schemas VALUES (18, 'Fenvilin.VSDD.Components.Component', 'DieName');
INSERT INTO Schemas VALUES (19, 'Fenvilin.VSDD.Components.Component', 'SetupNumber');
INSERT INTO Schemas VALUES (20, 'Fenvilin.VSDD.Components.Component', 'DirectModeType');
INSERT INTO Schemas VALUES (21, 'Fenvilin.VSDD.Components.Component', 'Quantity');
INSERT INTO Schemas VALUES (22, 'Fenvilin.VSDD.Components.Component', 'SelsavikType');
INSERT INTO Schemas VALUES (23, 'Fenvilin.VSDD.Components.Component', 'ProcessType');
INSERT INTO Schemas VALUES (24, 'Fenvilin.VSDD.Components.Component', 'MaterialCode');
INSERT INTO Schemas VALUES (25, 'Fenvilin.VSDD.Components.Component', 'SetupFlg');
INSERT INTO Schemas VALUES (26, 'Fenvilin.VSDD.Components.Component', 'Rotation');
INSERT INTO Schemas VALUES (27, 'Fenvilin.VSDD.Components.Component', 'Line');
INSERT INTO Schemas VALUES (28, 'Fenvilin.VSDD.Components.Component', 'Obverse');
INSERT INTO Schemas VALUES (29, 'Fenvilin.VSDD.Components.Component', 'RotationAngle');
INSERT INTO Schemas VALUES (30, 'Fenvilin.VSDD.Components.Component', 'ExistSYPK');
