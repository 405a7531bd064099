-- The workflow database valrelio_workflow. Every statement can run again on a loaded database.
-- F_CONTENT and F_REMARK are 60 characters in T_WF_TASK and whole text in T_WF_TASK_CONTENT.
-- Columns with TIME in their name are timestamps; the others hold strings.

CREATE TABLE IF NOT EXISTS T_WF_TASK (
    F_ID varchar PRIMARY KEY,
    F_FLOW_ID varchar,
    F_TYPE varchar,
    F_KIND varchar,
    F_LOCK varchar,
    F_PARENT_ID varchar,
    F_PREV_ID varchar,
    F_NEXT_ID varchar,
    F_CONTENT varchar(60),
    F_REMARK varchar(60),
    F_CREATE_TIME timestamp
);

CREATE TABLE IF NOT EXISTS T_WF_TASK_CONTENT (
    F_ID varchar PRIMARY KEY,
    F_FLOW_ID varchar,
    F_URL varchar,
    F_URL_CONTENT text,
    F_URL_TEMPLATE varchar,
    F_URL_TCONTENT text,
    F_CONTENT text,
    F_REMARK text,
    F_TRIGGER varchar
);

CREATE TABLE IF NOT EXISTS T_WF_TOKEN (
    F_ID varchar PRIMARY KEY,
    F_TASK_ID varchar,
    F_FLOW_ID varchar,
    F_ACTIVE varchar,
    F_CONTENT text
);

CREATE TABLE IF NOT EXISTS T_WF_VARIABLE (
    F_ID varchar PRIMARY KEY,
    F_TASK_ID varchar,
    F_FLOW_ID varchar,
    F_NAME varchar,
    F_VALUE text
);

CREATE TABLE IF NOT EXISTS T_WF_URGER (
    F_ID varchar PRIMARY KEY,
    F_TASK_ID varchar,
    F_FLOW_ID varchar,
    F_CONTENT text
);

CREATE TABLE IF NOT EXISTS T_WF_PROPHET (
    F_ID varchar PRIMARY KEY,
    F_TASK_ID varchar,
    F_FLOW_ID varchar,
    F_CONTENT text
);

-- The numbers of GSqlDataAccess.GetNextSequence, one row a sequence name.
CREATE TABLE IF NOT EXISTS T_SEQUENCE (
    F_NAME varchar PRIMARY KEY,
    F_VALUE bigint NOT NULL
);
