CREATE TABLE IF NOT EXISTS EquipmentTable (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    MachName TEXT,
    IP TEXT,
    Port INTEGER,
    Model INTEGER
);

CREATE TABLE IF NOT EXISTS NcHistory (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    EID INTEGER,
    IDestType INTEGER,
    FileName TEXT,
    DateTime DATETIME,
    Action INTEGER,
    strResult TEXT,
    strResultID TEXT,
    strPath TEXT,
    strMapCode TEXT,
    bolDelFile BOOLEAN,
    strDelFilePath TEXT
);

CREATE TABLE IF NOT EXISTS BackHistroy (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    EID INTEGER,
    FileName TEXT,
    DateTime DATETIME,
    Action INTEGER,
    strResult TEXT,
    strResultID TEXT,
    strPath TEXT,
    strMapCode TEXT
);

CREATE TABLE IF NOT EXISTS ToolHistroy (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    EID INTEGER,
    FileName TEXT,
    DateTime DATETIME,
    FileSize INTEGER,
    Action INTEGER,
    strResult TEXT,
    strResultID TEXT,
    strPath TEXT,
    strMapCode TEXT
);
