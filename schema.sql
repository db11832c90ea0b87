create table if not exists trans_appprocdetail (
    appprocdetail_id serial primary key,
    appprocdetail_mainid int,
    appprocdetail_processid int,
    appprocdetail_startdatetime timestamp,
    appprocdetail_enddatetime timestamp,
    appprocdetail_userid varchar(50),
    appprocdetail_timeinterval int,
    appprocdetail_windowuser varchar(100)
);
