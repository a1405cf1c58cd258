-- History database: submitted workflows and locked source files
create table WorkflowHistory (submit_date text, workflow_name text, workflow_path text, updated_date text, display_name text, short_name text, delete_workflow_job text);
create table Information (key text, value text);
create table LockedFiles (file_name text, lock_time text, file_path text, mac_address text);
