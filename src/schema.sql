-- WebSite.DAL database: every table and column that the queries of the library name.
-- Plain DDL for SQL Server; the SQLite stand-in in stubs/ runs it as it is.

create table user_org (
    org_id varchar(50) not null,
    org_name nvarchar(100),
    org_admin_id varchar(50),
    province nvarchar(50),
    city nvarchar(50),
    county nvarchar(50),
    address nvarchar(200),
    register_date datetime,
    check_user_id varchar(50),
    check_date datetime
);

create table user_info (
    user_id varchar(50) not null,
    user_name nvarchar(50),
    user_password nvarchar(100),
    user_password_tip nvarchar(100),
    user_real_name nvarchar(50),
    user_mobile varchar(50),
    user_phone varchar(50),
    register_date datetime,
    check_user_id varchar(50),
    check_date datetime,
    system nvarchar(50)
);

create table setting_color (
    record_id int identity(1,1) primary key,
    type_name1 nvarchar(50),
    type_name2 nvarchar(50),
    label_text nvarchar(50),
    min_value float,
    max_value float,
    rgb varchar(20)
);

create table meto_envi_info (
    station_num varchar(20) not null,
    station_name nvarchar(50),
    lon float,
    lat float,
    station_type nvarchar(20),
    info nvarchar(20),
    city nvarchar(50),
    cnty nvarchar(50),
    surf_aws_station_num varchar(20)
);

create table meto_surf_aws_info (
    station_num varchar(20) not null,
    station_name nvarchar(50),
    lon float,
    lat float,
    altitude float,
    station_type nvarchar(20),
    city nvarchar(50),
    cnty nvarchar(50),
    is_forecast_edit int
);

create table envi_observe_hour_data (
    station_num varchar(20) not null,
    observe_date datetime not null,
    aqi int,
    primary_pol nvarchar(50),
    pm10_1h_value float, pm25_1h_value float, o3_1h_value float, o3_8h_value float,
    so2_1h_value float, no2_1h_value float, co_1h_value float,
    pm10_1h_aqi int, pm25_1h_aqi int, o3_1h_aqi int, so2_1h_aqi int, no2_1h_aqi int, co_1h_aqi int
);

create table envi_observe_day_data (
    station_num varchar(20) not null,
    observe_date datetime not null,
    aqi int,
    aqi_level int,
    aqi_class nvarchar(20),
    primary_pol nvarchar(50),
    pm10_24h_value float, pm25_24h_value float, o3_8h_max_value float, o3_1h_max_value float,
    so2_24h_value float, no2_24h_value float, co_24h_value float,
    pm10_24h_aqi int, pm25_24h_aqi int, o3_8h_max_aqi int, so2_24h_aqi int, no2_24h_aqi int, co_24h_aqi int
);

create table envi_observe_param_hour_data (
    station_num varchar(20) not null,
    observe_date datetime not null,
    mlh float, vi float, stability_level float, swi float, tcc float
);

create table envi_observe_param_day_data (
    station_num varchar(20) not null,
    observe_date datetime not null,
    mlh float, vi float, stability_level float, swi float, tcc float
);

create table surf_aws_hour_data (
    station_num varchar(20) not null,
    observe_date datetime not null,
    prs float, prs_sea float, tem float, rhu float, dpt float,
    win_d_2mi_avg float, win_s_2mi_avg float, win_d_10mi_avg float, win_s_10mi_avg float,
    pre float, vis_min float
);

create table surf_aws_day_data (
    station_num varchar(20) not null,
    observe_date datetime not null,
    prs_avg float, prs_sea_avg float, tem_avg float, rhu_avg float,
    win_d_2mi_avg float, win_s_2mi_avg float, win_d_10mi_avg float, win_s_10mi_avg float,
    pre_time_2020 float, vis_min float, ssh float
);

create table envi_forecast_cma_day_data (
    station_num varchar(20) not null,
    forecast_date datetime not null,
    forecast_hour int not null,
    aqi int, aqi_level int, primary_pol nvarchar(50), o3_value float
);

create table envi_forecast_rmapschem_day_data (
    station_num varchar(20) not null,
    forecast_date datetime not null,
    forecast_hour int not null,
    aqi int, primary_pol nvarchar(50), o3_value float
);

create table envi_forecast_bj_cuace_day_data (
    station_num varchar(20) not null,
    forecast_date datetime not null,
    forecast_hour int not null,
    aqi int, primary_pol nvarchar(50), o3_value float
);

create table envi_forecast_bj_cuace_hour_data (
    station_num varchar(20) not null,
    forecast_date datetime not null,
    forecast_hour int not null,
    aqi int, aqi_class nvarchar(20), primary_pol nvarchar(50),
    o3_value float, pm25_value float, pm10_value float, so2_value float, no2_value float, co_value float
);

create table envi_forecast_bj_laf_hour_data (
    station_num varchar(20) not null,
    forecast_date datetime not null,
    forecast_hour int not null,
    aqi int, aqi_class nvarchar(20), primary_pol nvarchar(50),
    o3_value float, pm25_value float, pm10_value float, so2_value float, no2_value float, co_value float
);

create table envi_forecast_cma_hour_data (
    station_num varchar(20) not null,
    forecast_date datetime not null,
    forecast_hour int not null,
    aqi int, aqi_class nvarchar(20), primary_pol nvarchar(50),
    o3_value float, pm25_value float, pm10_value float, so2_value float, no2_value float, co_value float
);

create table envi_forecast_wrfchem_hour_data (
    station_num varchar(20) not null,
    forecast_date datetime not null,
    forecast_hour int not null,
    aqi int, aqi_class nvarchar(20), primary_pol nvarchar(50),
    o3_value float, pm25_value float, pm10_value float, so2_value float, no2_value float, co_value float
);

create table envi_forecast_camx_hour_data (
    station_num varchar(20) not null,
    forecast_date datetime not null,
    forecast_hour int not null,
    aqi int, aqi_class nvarchar(20), primary_pol nvarchar(50),
    o3_value float, pm25_value float, pm10_value float, so2_value float, no2_value float, co_value float
);

create table envi_forecast_cmaq_hour_data (
    station_num varchar(20) not null,
    forecast_date datetime not null,
    forecast_hour int not null,
    aqi int, aqi_class nvarchar(20), primary_pol nvarchar(50),
    o3_value float, pm25_value float, pm10_value float, so2_value float, no2_value float, co_value float
);

create table envi_forecast_user_edit_data (
    station_num varchar(20) not null,
    forecast_date datetime not null,
    forecast_hour int not null,
    aqi int, aqi_class nvarchar(20), primary_pol nvarchar(50),
    o3_value float, pm25_value float, pm10_value float, so2_value float, no2_value float, co_value float,
    user_id varchar(50)
);

create table envi_forecast_user_edit_data_temp (
    station_num varchar(20) not null,
    forecast_date datetime not null,
    forecast_hour int not null,
    aqi int, aqi_class nvarchar(20), primary_pol nvarchar(50),
    o3_value float, pm25_value float, pm10_value float, so2_value float, no2_value float, co_value float,
    user_id varchar(50)
);

create table envi_forecast_check_day_data (
    station_num varchar(20) not null,
    forecast_date datetime not null,
    forecast_hour int not null,
    forecaster nvarchar(50),
    forecast_s1 float, forecast_f1 float, forecast_f2 float, forecast_f3 float,
    forecast_f4 float, forecast_f5 float, forecast_s2 float, forecast_r float
);

create table product_type (
    type_id int identity(1,1) primary key,
    type_name2 nvarchar(100)
);

create table product_list (
    record_id int identity(1,1) primary key,
    product_type_id int,
    product_unit nvarchar(100),
    product_name nvarchar(200),
    source_file_path nvarchar(500),
    show_file_path nvarchar(500),
    make_person nvarchar(50),
    make_date datetime,
    publish_person nvarchar(50),
    publish_date datetime
);

create table product_send_record (
    product_id varchar(50),
    name nvarchar(500),
    state nvarchar(50),
    user_id varchar(50),
    time_write datetime
);

create table product_email (
    email_id int not null,
    email_name nvarchar(50),
    email_address varchar(100),
    department nvarchar(100)
);

create table product_email_send (
    email_address varchar(100),
    email_password varchar(100),
    department nvarchar(100)
);

create table product_disk (
    disk_id int not null,
    disk_name nvarchar(50),
    user_name nvarchar(50),
    user_password nvarchar(100),
    disk_address nvarchar(500),
    department nvarchar(100)
);

create table product_ftp (
    ftp_id int not null,
    ftp_name nvarchar(50),
    ftp_address varchar(100),
    ftp_path nvarchar(200),
    ftp_port int,
    user_name nvarchar(50),
    user_password nvarchar(100),
    department nvarchar(100)
);

create table standard_document (
    file_type1 nvarchar(50),
    file_name nvarchar(200)
);
