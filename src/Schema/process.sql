-- MySQL database `process` (Static_Config.Process_MySQLCon).
create table virtual_pkgname (
  id int auto_increment primary key,
  name varchar(1000) not null default '',
  url varchar(1000) not null default '',
  addTime bigint not null default 0
);
create table autoupdate_task (
  id int auto_increment primary key,
  Did int not null default 0,
  ResId int not null default 0,
  Enabled int not null default 1
);
create table dids_badwords (
  id int auto_increment primary key,
  did int not null default -1,
  word text not null default '',
  WhiteList text not null default '',
  WordRange int not null default 0,
  IsEngWord int not null default 0,
  Enabled int not null default 1,
  level int not null default 1,
  Des varchar(500) not null default '',
  WordType varchar(200) not null default '',
  AddTime bigint not null default 0,
  EditTime bigint not null default 0
);
create table click_badword (
  id int auto_increment primary key,
  word varchar(500) not null default '',
  FromWordId int not null default 0,
  AddTime bigint not null default 0
);
