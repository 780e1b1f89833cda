-- Chicklist 데이터베이스 스키마 (최초 실행 시 checklist.db 생성)

CREATE TABLE IF NOT EXISTS Projects (
    ProjectId INTEGER PRIMARY KEY AUTOINCREMENT,
    ProjectName TEXT NOT NULL DEFAULT '',
    PermitNumber TEXT,
    Location TEXT,
    ArchitecturalOwner TEXT,
    Architect TEXT,
    ProjectScale TEXT,
    TotalArea TEXT,
    Floors TEXT,
    MainPurpose TEXT,
    SupervisionTypeId INTEGER NOT NULL DEFAULT 0,
    MainStructure TEXT,
    PermitDate TEXT,
    StartDate TEXT,
    PlannedCompletionDate TEXT,
    ContractPeriodStart TEXT,
    ContractPeriodEnd TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0,
    CreatedDate TEXT,
    ModifiedDate TEXT,
    DongCount INTEGER NOT NULL DEFAULT 0,
    Status TEXT NOT NULL DEFAULT '진행'
);

CREATE TABLE IF NOT EXISTS DongInfo (
    DongId INTEGER PRIMARY KEY AUTOINCREMENT,
    ProjectId INTEGER NOT NULL,
    DongName TEXT NOT NULL DEFAULT '',
    BasementFloors INTEGER NOT NULL DEFAULT 0,
    GroundFloors INTEGER NOT NULL DEFAULT 0,
    Description TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS Supervisors (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ProjectId INTEGER NOT NULL,
    SupervisorName TEXT,
    LicenseNumber TEXT,
    ResponsiblePerson TEXT,
    SupervisionStartDate TEXT,
    SupervisionEndDate TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS DisciplineSupervisors (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ProjectId INTEGER NOT NULL,
    DisciplineName TEXT,
    SupervisorName TEXT NOT NULL DEFAULT '',
    LicenseNumber TEXT,
    SupervisionStartDate TEXT,
    SupervisionEndDate TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS Contractors (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ProjectId INTEGER NOT NULL,
    ContractorName TEXT,
    RegistrationNumber TEXT,
    ResponsiblePerson TEXT,
    InspectionStartDate TEXT,
    InspectionEndDate TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS DisciplineManagers (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ContractorId INTEGER NOT NULL,
    ManagerName TEXT NOT NULL DEFAULT '',
    DisciplineName TEXT,
    ParticipationStartDate TEXT,
    ParticipationEndDate TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

-- 조회용 기준 테이블
CREATE TABLE IF NOT EXISTS SupervisionType (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SupervisionType TEXT NOT NULL,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS StageName (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    StageName TEXT NOT NULL,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS WorkType (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    WorkType TEXT NOT NULL,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS MainDiscipline (
    MainDisciplineId INTEGER PRIMARY KEY AUTOINCREMENT,
    MainDisciplineName TEXT NOT NULL,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS Discipline (
    DisciplineId INTEGER PRIMARY KEY AUTOINCREMENT,
    DisciplineName TEXT NOT NULL,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS SubDiscipline (
    SubDisciplineId INTEGER PRIMARY KEY AUTOINCREMENT,
    SubDisciplineName TEXT NOT NULL,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ContentCategory (
    ContentCategoryId INTEGER PRIMARY KEY AUTOINCREMENT,
    ContentCategoryName TEXT NOT NULL,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS WeatherInfo (
    WeatherId INTEGER PRIMARY KEY AUTOINCREMENT,
    SkyCondition TEXT NOT NULL DEFAULT '',
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

-- 마스터 점검항목
CREATE TABLE IF NOT EXISTS ChecklistItemStep (
    ItemId INTEGER PRIMARY KEY AUTOINCREMENT,
    ReviewDetail TEXT,
    ReviewCategory TEXT,
    SupervisionType INTEGER NOT NULL DEFAULT 0,
    StageName INTEGER NOT NULL DEFAULT 0,
    WorkType INTEGER NOT NULL DEFAULT 0,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ChecklistItemTrade (
    ItemId INTEGER PRIMARY KEY AUTOINCREMENT,
    ReviewDetail TEXT,
    StandardReference TEXT,
    SupervisionTypeId INTEGER NOT NULL DEFAULT 0,
    MainDisciplineId INTEGER NOT NULL DEFAULT 0,
    DisciplineId INTEGER NOT NULL DEFAULT 0,
    SubDisciplineId INTEGER NOT NULL DEFAULT 0,
    WorkTypeId INTEGER NOT NULL DEFAULT 0,
    ContentCategoryId INTEGER NOT NULL DEFAULT 0,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

-- 공종별 체크리스트 점검 결과
CREATE TABLE IF NOT EXISTS CLTrade (
    CLTradeId INTEGER PRIMARY KEY AUTOINCREMENT,
    ProjectId INTEGER NOT NULL,
    DongId INTEGER NOT NULL DEFAULT 0,
    ChecklistItemTradeId INTEGER NOT NULL,
    IssuedDate TEXT,
    FloorInfo TEXT,
    Location TEXT,
    Category TEXT,
    IsCompliant INTEGER,
    ActionRequired TEXT,
    DocumentNumber TEXT,
    DocumentSeq INTEGER NOT NULL DEFAULT 0,
    SupervisionTypeId INTEGER NOT NULL DEFAULT 0,
    DisciplineId INTEGER NOT NULL DEFAULT 0,
    SubDisciplineId INTEGER NOT NULL DEFAULT 0,
    WorkTypeId INTEGER NOT NULL DEFAULT 0,
    StandardReference TEXT,
    ContractorInspectionDate TEXT,
    SupervisorInspectionDate TEXT,
    DisciplineManagerName TEXT,
    DisciplineSupervisorName TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0,
    CreatedDate TEXT,
    ModifiedDate TEXT
);

-- 단계별 체크리스트 점검 결과
CREATE TABLE IF NOT EXISTS CLStep (
    CLStepId INTEGER PRIMARY KEY AUTOINCREMENT,
    ProjectId INTEGER NOT NULL,
    StageNameId INTEGER NOT NULL,
    ChecklistItemStepId INTEGER NOT NULL,
    PeriodStart TEXT,
    PeriodEnd TEXT,
    IsCompliant INTEGER,
    ActionRequired TEXT,
    DocumentNumber TEXT,
    DocumentSeq INTEGER NOT NULL DEFAULT 0,
    IsDeleted INTEGER NOT NULL DEFAULT 0,
    CreatedDate TEXT,
    ModifiedDate TEXT
);

-- 감리일지
CREATE TABLE IF NOT EXISTS SupervisionLog (
    LogId INTEGER PRIMARY KEY AUTOINCREMENT,
    ProjectId INTEGER NOT NULL,
    IssuedDate TEXT,
    DongId INTEGER NOT NULL DEFAULT 0,
    Weather TEXT,
    SpecialNote TEXT,
    IssueAndAction TEXT,
    DocumentNumber TEXT,
    DocumentSeq INTEGER NOT NULL DEFAULT 0,
    CreatedAt TEXT,
    UpdatedAt TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS SupervisionLogCLTrade (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SupervisionLogId INTEGER NOT NULL,
    CLTradeId INTEGER NOT NULL,
    FloorInfo TEXT,
    Location TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0,
    CreatedAt TEXT,
    UpdatedAt TEXT,
    UNIQUE (SupervisionLogId, CLTradeId)
);

CREATE TABLE IF NOT EXISTS UserCLTrade (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    LogId INTEGER NOT NULL,
    DisciplineAndSub TEXT,
    WorkAndCategory TEXT,
    ReviewDetail TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0,
    CreatedAt TEXT
);

-- 설정
CREATE TABLE IF NOT EXISTS Setup (
    SetupId INTEGER PRIMARY KEY AUTOINCREMENT,
    SupervisorName TEXT,
    LicenseNumber TEXT,
    FontName_SummaryReport TEXT,
    FontName_StepSupervisionLog TEXT,
    FontName_StepChecklist TEXT,
    FontName_TradeSupervisionLog TEXT,
    FontName_TradeChecklist TEXT,
    FontName_DailySupervisionLog TEXT,
    UseDocumentNumber INTEGER NOT NULL DEFAULT 1,
    DocumentNumberPrefix TEXT,
    SignatureImage BLOB,
    SignatureFileName TEXT,
    SignatureImageUpdatedAt TEXT,
    CreatedAt TEXT,
    UpdatedAt TEXT
);

-- 기준 데이터
INSERT INTO SupervisionType (Id, SupervisionType) VALUES (1, '비상주감리'), (2, '상주감리'), (3, '책임상주감리');
INSERT INTO WorkType (Id, WorkType) VALUES (1, '기본업무'), (2, '기본외업무');
INSERT INTO MainDiscipline (MainDisciplineName) VALUES ('건축'), ('구조'), ('설비');
INSERT INTO Discipline (DisciplineName) VALUES ('철근콘크리트공사'), ('방수공사'), ('창호공사'), ('기계설비공사');
INSERT INTO SubDiscipline (SubDisciplineName) VALUES ('철근'), ('거푸집'), ('콘크리트');
INSERT INTO ContentCategory (ContentCategoryName) VALUES ('자재'), ('시공'), ('안전');
INSERT INTO StageName (StageName) VALUES ('착공'), ('기초'), ('골조'), ('마감'), ('준공');
-- 기본 설정 (문서번호 사용)
INSERT INTO Setup (UseDocumentNumber) VALUES (1);
INSERT INTO WeatherInfo (SkyCondition) VALUES ('맑음'), ('흐림'), ('비'), ('눈');
