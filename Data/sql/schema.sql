-- Every table and column that the data layer's SQL uses, in T-SQL types that SQLite also reads.
-- Times of day are datetime values on 1900-01-01; only their time part counts.

CREATE TABLE Department (
    idDepartment uniqueidentifier NOT NULL PRIMARY KEY,
    name nvarchar(100)
);

CREATE TABLE Employees (
    idEmployees uniqueidentifier NOT NULL PRIMARY KEY,
    number int,
    rhEmployeeNumber varchar(50),
    name nvarchar(200),
    idDepartment uniqueidentifier,
    typeOfApproval int NOT NULL DEFAULT 0,
    enable bit NOT NULL DEFAULT 1,
    removeLunchHour bit,
    removeLunchHourWithoutMoviments bit,
    createdAt datetime,
    updatedAt datetime,
    deletedAt datetime
);

CREATE TABLE EmployeesDataChanged (
    idEmployeesDataChanged uniqueidentifier NOT NULL PRIMARY KEY,
    idEmployees uniqueidentifier,
    name varchar(100),
    oldValue nvarchar(200),
    value nvarchar(200),
    createdAt datetime
);

CREATE TABLE Reasons (
    idReasons uniqueidentifier NOT NULL PRIMARY KEY,
    name nvarchar(200),
    abbreviation varchar(20),
    backColor varchar(20),
    textColor varchar(20),
    countAbsenteeism bit NOT NULL DEFAULT 0,
    discountFromExpectedHours bit NOT NULL DEFAULT 0,
    countToEffectiveHours bit NOT NULL DEFAULT 0,
    discountFromCompensatoryBreak bit NOT NULL DEFAULT 0,
    isExported bit NOT NULL DEFAULT 0,
    backColorYellowExportGerhup bit NOT NULL DEFAULT 0,
    differentColorsWhenMovements bit NOT NULL DEFAULT 0,
    backColorWhenMovements varchar(20),
    textColorWhenMovements varchar(20),
    alertsWhenMovements bit NOT NULL DEFAULT 0,
    mandatoryAddJustificationDocument bit NOT NULL DEFAULT 0,
    absenceTimeIsAddedToTheEffectiveHoursColumn bit NOT NULL DEFAULT 0,
    deletedAt datetime
);

CREATE TABLE Absences (
    idAbsences uniqueidentifier NOT NULL PRIMARY KEY,
    startDate datetime NOT NULL,
    endDate datetime NOT NULL,
    numberDays float NOT NULL DEFAULT 0,
    hours int NOT NULL DEFAULT 0,
    minutes int NOT NULL DEFAULT 0,
    comments nvarchar(500),
    approved bit NOT NULL DEFAULT 0,
    approvedBySuperior bit NOT NULL DEFAULT 0,
    justify bit NOT NULL DEFAULT 0,
    reason uniqueidentifier,
    createdAt datetime,
    updatedAt datetime,
    deletedAt datetime
);

CREATE TABLE EmployeeAbsences (
    idEmployeeAbsences uniqueidentifier NOT NULL PRIMARY KEY,
    idAbsences uniqueidentifier,
    idEmployee uniqueidentifier,
    createdAt datetime,
    deletedAt datetime
);

CREATE TABLE AbsencesJustification (
    idAbsencesJustification uniqueidentifier NOT NULL PRIMARY KEY,
    idAbsences uniqueidentifier
);

CREATE TABLE TaskManagement (
    idTaskManagement uniqueidentifier NOT NULL PRIMARY KEY,
    name nvarchar(200),
    deletedAt datetime
);

CREATE TABLE EmployeesTaskManagementIndex (
    idEmployeesTaskManagementIndex uniqueidentifier NOT NULL PRIMARY KEY,
    idEmployees uniqueidentifier,
    idTaskManagement uniqueidentifier,
    taskManagementIndexType int,
    taskManagementIndexValue float,
    createdAt datetime,
    updatedAt datetime,
    deletedAt datetime
);

CREATE TABLE Approvals (
    idApprovals uniqueidentifier NOT NULL PRIMARY KEY,
    typeOfApproval varchar(50),
    idGeneral uniqueidentifier,
    idEmployeesWhoApproved uniqueidentifier,
    numberOfApprovals int,
    levelOfApproval int,
    approved bit NOT NULL DEFAULT 0,
    createdAt datetime,
    updatedAt datetime,
    deletedAt datetime
);

CREATE TABLE Schedules (
    idSchedules uniqueidentifier NOT NULL PRIMARY KEY,
    name nvarchar(200),
    code varchar(50),
    abbreviation varchar(20),
    color varchar(20),
    textColor varchar(20),
    minWorkHours datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    entryHour datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    exitHour datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    startEntryHour datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    stopEntryHour datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    startExitHour datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    stopExitHour datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    hourToChangeDay datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    isentoBreakTime datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    notDiscountBreakIfWorkLessThan datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    minWeekWorkHours datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    minMonthWorkHours datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    toleranceWeekIsento datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    toleranceMonthIsento datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    fixedStart1 datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    fixedStop1 datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    fixedStart2 datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    fixedStop2 datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    isento bit NOT NULL DEFAULT 0,
    weekSchedule bit NOT NULL DEFAULT 0,
    monthIsento bit NOT NULL DEFAULT 0,
    startPreviousDay bit NOT NULL DEFAULT 0,
    ignoreBreakHours bit NOT NULL DEFAULT 0,
    fixed1 bit NOT NULL DEFAULT 0,
    fixed2 bit NOT NULL DEFAULT 0,
    availableToAllDepartments bit NOT NULL DEFAULT 0,
    enabled bit NOT NULL DEFAULT 0,
    weeklyComplementaryBreak bit NOT NULL DEFAULT 0,
    weeklyRequiredBreak bit NOT NULL DEFAULT 0,
    countAsNightHours bit NOT NULL DEFAULT 0
);

-- A break of a schedule: exitHour is when the employee goes out, entryHour when they come back.
CREATE TABLE SchedulesBreaks (
    idBreaks uniqueidentifier NOT NULL PRIMARY KEY,
    idSchedule uniqueidentifier NOT NULL,
    duration datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    exitHour datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    entryHour datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    startEntryHour datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    stopEntryHour datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    startExitHour datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    stopExitHour datetime NOT NULL DEFAULT '1900-01-01 00:00:00',
    countToRemoveLunchHour bit NOT NULL DEFAULT 0,
    proccessTimeAndMovs bit NOT NULL DEFAULT 0,
    deletedAt datetime
);

-- The weekly schedule: weekDay 0 is Sunday. A NULL idEmployee is the company's association.
CREATE TABLE SchedulesAssociations (
    idSchedulesAssociations uniqueidentifier NOT NULL PRIMARY KEY,
    idEmployee uniqueidentifier,
    idSchedule uniqueidentifier NOT NULL,
    weekDay int NOT NULL
);

CREATE TABLE SchedulesChanges (
    idSchedulesChanges uniqueidentifier NOT NULL PRIMARY KEY,
    idEmployee uniqueidentifier,
    idScheduleBefore uniqueidentifier,
    idScheduleAfter uniqueidentifier,
    year int,
    month int,
    day int,
    deletedAt datetime
);

CREATE TABLE Movements (
    idMovements uniqueidentifier NOT NULL PRIMARY KEY,
    idEmployee uniqueidentifier NOT NULL,
    date datetime NOT NULL,
    workCode varchar(50),
    automatic bit NOT NULL DEFAULT 0,
    ignoreToBreakTime bit NOT NULL DEFAULT 0,
    createdAt datetime,
    deletedAt datetime
);

CREATE TABLE Exceptions (
    idExceptions uniqueidentifier NOT NULL PRIMARY KEY,
    idEmployee uniqueidentifier NOT NULL,
    date datetime NOT NULL,
    ignored bit NOT NULL DEFAULT 0,
    createdAt datetime
);

-- A NULL idDepartment is a holiday for every department.
CREATE TABLE Holidays (
    idHolidays uniqueidentifier NOT NULL PRIMARY KEY,
    date datetime NOT NULL,
    name nvarchar(200),
    halfDay bit NOT NULL DEFAULT 0,
    idDepartment uniqueidentifier
);

CREATE TABLE Vacations (
    idVacations uniqueidentifier NOT NULL PRIMARY KEY,
    idEmployee uniqueidentifier NOT NULL,
    startDate datetime NOT NULL,
    endDate datetime NOT NULL,
    numberDays float NOT NULL DEFAULT 0,
    observations nvarchar(500),
    approved bit NOT NULL DEFAULT 0,
    deletedAt datetime
);

CREATE TABLE VacationsResume (
    idVacationsResume uniqueidentifier NOT NULL PRIMARY KEY,
    idEmployee uniqueidentifier NOT NULL,
    year int NOT NULL,
    total float NOT NULL DEFAULT 0,
    used float NOT NULL DEFAULT 0,
    older float NOT NULL DEFAULT 0,
    code varchar(50),
    notes nvarchar(500),
    updatedAt datetime
);

-- The day's summary that Core.ResumeWorkHours stores. Hour values are datetime on 1900-01-01.
CREATE TABLE WorkResume (
    idWorkResume uniqueidentifier NOT NULL PRIMARY KEY,
    idEmployee uniqueidentifier NOT NULL,
    date datetime NOT NULL,
    idSchedule uniqueidentifier,
    isOnAbsence bit NOT NULL DEFAULT 0,
    isOnVacations bit NOT NULL DEFAULT 0,
    hasCompanyScheduleAssociation bit NOT NULL DEFAULT 0,
    hasNotCompanyScheduleAssociation bit NOT NULL DEFAULT 0,
    isIsento bit NOT NULL DEFAULT 0,
    isLate bit NOT NULL DEFAULT 0,
    isFault bit NOT NULL DEFAULT 0,
    ignoredException bit NOT NULL DEFAULT 0,
    discountLunchHour bit NOT NULL DEFAULT 0,
    isHoliday bit NOT NULL DEFAULT 0,
    isSpecialWeekend bit NOT NULL DEFAULT 0,
    isHolidayWeekend bit NOT NULL DEFAULT 0,
    driveHour bit NOT NULL DEFAULT 0,
    extraHoursManual bit NOT NULL DEFAULT 0,
    closed bit NOT NULL DEFAULT 0,
    expectedHours datetime,
    workHours datetime,
    breakHoursExpected datetime,
    breakHours datetime,
    extraHours datetime,
    workHoursAfterTolerance datetime,
    dayAbsenceTime datetime,
    lateTime datetime,
    extraHoursManualValue datetime,
    startOfDay datetime NOT NULL,
    endOfDay datetime NOT NULL,
    notes nvarchar(1000),
    reason uniqueidentifier,
    createdAt datetime,
    updatedAt datetime,
    deletedAt datetime
);

-- The placeholder schedule "without schedule": every time at 00:00 and every flag off.
INSERT INTO Schedules (idSchedules, name) VALUES ('0c4ee874-5dfc-4f9d-8b8f-be71e65fb8af', 'Without schedule');

-- The pending reason of the absences that Core.AddMonthAbsence adds for unjustified faults.
INSERT INTO Reasons (idReasons, name, abbreviation) VALUES ('64696ecc-4ffd-4e76-b646-67b947444cbb', 'Fault awaiting justification', 'FJ');
