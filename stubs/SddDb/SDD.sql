-- Stand-in for the schema of the SDD database, which belongs to another product.
-- Only the tables and columns that vSDD's SDD link (namespace Fenvilin.VSDD.CommandServer.Sdd) reads and writes.
-- Database name: SDD.

-- Parts registered in SDD: native shape (IGA) / BMF update times, unfold bitmap, part attributes.
CREATE TABLE Parts (
    PartName NVARCHAR(100) NOT NULL PRIMARY KEY,
    Comment NVARCHAR(255) NULL,
    MaterialName NVARCHAR(50) NULL,
    Material NVARCHAR(50) NULL,
    Thickness FLOAT NULL,
    IgaUpdateTime DATETIME NULL,
    BmfUpdateTime DATETIME NULL,
    UnfoldBitmapPath NVARCHAR(260) NULL,
    UpdateTime DATETIME NULL
);

-- Folders a part is stored in.
CREATE TABLE PartFolders (
    PartName NVARCHAR(100) NOT NULL,
    FolderName NVARCHAR(100) NOT NULL,
    PRIMARY KEY (PartName, FolderName)
);

-- Blank (sheet cutting) programs of a part, one per machine.
CREATE TABLE BlankPrograms (
    PartName NVARCHAR(100) NOT NULL,
    MachineName NVARCHAR(50) NOT NULL,
    UpdateTime DATETIME NOT NULL,
    PRIMARY KEY (PartName, MachineName)
);

-- Bend programs of a part, one per machine and layout.
CREATE TABLE BendPrograms (
    PartName NVARCHAR(100) NOT NULL,
    MachineName NVARCHAR(50) NOT NULL,
    LayoutName NVARCHAR(50) NOT NULL,
    ProgramName NVARCHAR(100) NULL,
    MaterialName NVARCHAR(50) NULL,
    PunchNo NVARCHAR(50) NULL,
    DaiNo NVARCHAR(50) NULL,
    DevX FLOAT NULL,
    DevY FLOAT NULL,
    UpdateTime DATETIME NULL,
    PRIMARY KEY (PartName, MachineName, LayoutName)
);

-- Work centers (processes) and their machine.
CREATE TABLE WorkCenters (
    WorkCenterNo INT NOT NULL PRIMARY KEY,
    MachineName NVARCHAR(50) NOT NULL
);

-- Bend schedules.
CREATE TABLE BVSDD_SDD_SCHEDULE (
    ScheduleName NVARCHAR(50) NOT NULL PRIMARY KEY,
    WorkCenterNo INT NOT NULL,
    MachineName NVARCHAR(50) NOT NULL
);

-- Bend schedule data, identified by schedule name and order (1..).
-- OperatingCondition: NULL not started, 9 in progress, 0 finished.
CREATE TABLE BVSDD_SDD_SCHEDULE_DATA (
    ScheduleName NVARCHAR(50) NOT NULL,
    OrderNo INT NOT NULL,
    PartName NVARCHAR(100) NOT NULL,
    LayoutName NVARCHAR(50) NULL,
    ProductNo NVARCHAR(50) NULL,
    DeliveryDate DATETIME NULL,
    ProductQuantity INT NOT NULL,
    ScheduleTime INT NOT NULL,
    OperatingCondition INT NULL,
    StartTime DATETIME NULL,
    EndTime DATETIME NULL,
    NonDefectiveQuantity INT NOT NULL,
    DefectiveQuantity INT NOT NULL,
    PRIMARY KEY (ScheduleName, OrderNo)
);
