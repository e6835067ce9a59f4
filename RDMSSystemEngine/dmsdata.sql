-- The schema of dmsdata.sqlite, the database of the engine (one table per entity set of
-- Model1Container), with the rows the programs need to start.
-- Make it beside the program with:  sqlite3 dmsdata.sqlite < dmsdata.sql

CREATE TABLE audit (
    id integer PRIMARY KEY AUTOINCREMENT,
    company_id integer,
    company_name varchar,
    branch_id integer,
    branch_name varchar,
    document_id integer,
    user_id integer NOT NULL,
    user_name varchar,
    operation_on integer,
    operation_type integer,
    old_value varchar,
    new_value varchar,
    operation_on_property varchar,
    operation_detail varchar,
    logged_in_windows_user varchar,
    application_user varchar,
    computer_ip varchar,
    public_ip varchar,
    timestamp integer
);

CREATE TABLE classificationlevel (
    id integer PRIMARY KEY AUTOINCREMENT,
    name varchar,
    lvl_nr integer NOT NULL
);

CREATE TABLE company (
    id integer PRIMARY KEY AUTOINCREMENT,
    name varchar
);

CREATE TABLE companybranch (
    id integer PRIMARY KEY AUTOINCREMENT,
    name varchar,
    company_id integer NOT NULL
);

CREATE TABLE companysetting (
    id integer PRIMARY KEY AUTOINCREMENT,
    company_id integer NOT NULL,
    label varchar,
    value varchar
);

CREATE TABLE dms_logs (
    id integer PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE docgroupmember (
    id integer PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE docgroup (
    id integer PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE docgrouptype (
    id integer PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE doctypesmeta (
    id integer PRIMARY KEY AUTOINCREMENT,
    doc_type_id integer NOT NULL,
    meta_name varchar,
    created integer NOT NULL
);

CREATE TABLE document (
    id integer PRIMARY KEY AUTOINCREMENT,
    created integer NOT NULL,
    updated integer,
    document_type_id integer NOT NULL,
    owner_user_id integer NOT NULL,
    internal_file_name varchar,
    doc_title varchar,
    file_type varchar
);

CREATE TABLE documents_status (
    id integer PRIMARY KEY AUTOINCREMENT,
    doc_id integer,
    archived_by varchar,
    hash varchar,
    cid integer NOT NULL,
    created integer NOT NULL,
    next_check integer NOT NULL,
    updated integer NOT NULL,
    tries integer NOT NULL,
    status integer NOT NULL
);

CREATE TABLE documentslockstate (
    id integer PRIMARY KEY AUTOINCREMENT,
    doc_id integer NOT NULL,
    user_id integer NOT NULL
);

CREATE TABLE documentsmeta (
    id integer PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE documenttype (
    id integer PRIMARY KEY AUTOINCREMENT,
    name varchar,
    created integer NOT NULL,
    updated integer
);

CREATE TABLE flowPendingNotification (
    id integer PRIMARY KEY AUTOINCREMENT,
    documentId integer NOT NULL,
    flowId varchar,
    stepId varchar,
    flowName varchar,
    stepName varchar,
    notificationDateTime datetime
);

CREATE TABLE flowPendingNotificationUser (
    id integer PRIMARY KEY AUTOINCREMENT,
    pendingNotificationID integer NOT NULL,
    userID integer NOT NULL,
    doneDateTime datetime,
    done bit,
    doneByUser varchar
);

CREATE TABLE repository (
    id integer PRIMARY KEY AUTOINCREMENT,
    name varchar,
    created integer NOT NULL,
    updated integer
);

CREATE TABLE user_2_docGroups (
    id integer PRIMARY KEY AUTOINCREMENT,
    user_id integer,
    documentGroup_Id integer,
    role_id integer,
    documentType_is integer
);

CREATE TABLE user2docgroups (
    id integer PRIMARY KEY AUTOINCREMENT,
    user_id integer NOT NULL,
    doc_group_id integer NOT NULL,
    branch_id integer NOT NULL,
    operation_group_id integer,
    created integer NOT NULL,
    updated integer
);

CREATE TABLE usergroup2usergrop (
    id integer PRIMARY KEY AUTOINCREMENT,
    UserGroup_id integer NOT NULL,
    UserGroupOperations_id integer NOT NULL
);

CREATE TABLE usergroupoperation (
    id integer PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE usergroup (
    id integer PRIMARY KEY AUTOINCREMENT,
    name varchar,
    created integer NOT NULL,
    updated integer
);

CREATE TABLE user (
    id integer PRIMARY KEY AUTOINCREMENT,
    user_name varchar,
    password varchar,
    first_name varchar,
    last_name varchar,
    user_group_id integer NOT NULL,
    admin bit NOT NULL,
    super_admin bit NOT NULL,
    company_id integer NOT NULL,
    branch_id integer NOT NULL
);

-- The rights that CurrentUser checks: 1 read, 2 create, 3 update, 4 delete.
INSERT INTO usergroupoperation (id) VALUES (1), (2), (3), (4);

-- The first login of the admin program: user admin, password admin (stored as its MD5).
INSERT INTO user (user_name, password, first_name, last_name, user_group_id, admin, super_admin, company_id, branch_id)
VALUES ('admin', '21232f297a57a5a743894a0e4a801fc3', 'Administrator', '', 0, 1, 1, 0, 0);
