-- SQL Server database `qoData` (Static_Config.Process_SQLCon), played by MariaDB here.
create table Division (
  dId int primary key,
  Name varchar(200) not null default ''
);
create table custom_section (
  id int primary key,
  name varchar(200) not null default '',
  section_list varchar(2000) not null default ''
);
create table sections (
  id int auto_increment primary key,
  project_id varchar(100) not null default '',
  project_name varchar(200) not null default '',
  section_name varchar(500) not null default '',
  section_text text not null default '',
  site_name varchar(200) not null default '',
  from_name varchar(500) not null default '',
  from_url varchar(1000) not null default '',
  custom_section_id int not null default 0
);
