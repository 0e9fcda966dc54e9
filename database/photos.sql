-- MIVENIX photo database (Firebird 3, dialect 3): "photos.gdb", in the same folder as the main database.
-- DataConnectionMIVENIXAndPhoto opens it by replacing the file name of DBConnect with photos.gdb
-- (same server, user and password); DataMIVENIXLoader.GetPhoto / havePhoto read it.
--
-- Separator: as schema.sql, every statement ends with a caret (SET TERM below); a runner drops the
-- lines starting with SET TERM and splits the rest on the caret.

SET TERM ^ ;

-- PHOTO: the image bytes (JPEG); DATE_PHOTO: when it was taken or changed (the panels compare it with
-- their cached copy)
CREATE TABLE PHOTO (
    INDIVIDU INTEGER NOT NULL PRIMARY KEY,
    PHOTO BLOB SUB_TYPE 0,
    DATE_PHOTO TIMESTAMP DEFAULT CURRENT_TIMESTAMP NOT NULL
)^

SET TERM ; ^
