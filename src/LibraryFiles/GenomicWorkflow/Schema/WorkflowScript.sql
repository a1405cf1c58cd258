-- Workflow script database: the workflow template, and the instance, run and file records written as a workflow runs
create table Information (key text, value text);
create table WorkflowConstants (config_id integer, workflow_type text, default_priority integer, allow_concurrent_workflows integer, allow_progressbar integer, allow_viewresults integer);
create table JobConstants (job_id integer, job_order integer, job_name text, description text, executable_name text, default_param_file text, job_type text,
    critical_job integer, wfstep_type text, success_job_id integer, failure_job_id integer, cancel_job_id integer, restart_job_id integer, resume_job_id integer,
    delete_workflow_job_id integer, allow_resume text, allow_concurrent_job integer, analysis text);
create table PreWorkflowJobConstants (job_id integer, job_order integer, job_name text, description text, executable_name text, default_param_file text,
    job_type text, critical_job integer, wfstep_type text, delete_workflow_job_id integer);
create table SupportedAnalyses (analysis text, active integer);
create table WorkflowInstance (config_id integer, workflow_instance_id text, display_name text, calling_app_name text, calling_app_id text, create_date text);
create table JobInstance (job_id integer, executable_name text, param_file text);
create table WorkflowRuns (workflow_id text, display_name text, priority integer, status text, status_text text, create_date text);
create table WorkflowRunJobs (workflow_id text, job_id integer, job_order integer, status text);
create table Parameters (key text, value text);
create table WorkflowDefaults (key text, value text);
create table Rules (key text, value text);
create table SupportFiles (key text, value text);
create table ResultsFileExtensions (extension text);
create table JobProgress (job_id integer, num_steps integer, steps_per_sourcefile integer, rate real);
create table SourceFiles (file_name text);
create table ResultsFiles (file_name text);
create table DataSources (datasource_id integer, column_name text, datasource_type text, extension text, optional integer, display_index integer, display_name text,
    display_path text, lock_source integer, copy_to_local integer, primary_source integer, primary_results integer, path_option text,
    related_datasource_id integer, analysis text);
create table DataFiles (row integer, datasource_id integer, file_name text);
