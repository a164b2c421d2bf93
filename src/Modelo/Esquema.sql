-- Esquema de la base de datos eSFA: las tablas y la vista que el servicio lee y escribe.
CREATE TABLE T_ROUTE (
    ROUTE_ID varchar(50) NOT NULL PRIMARY KEY,
    DESCRIPTION varchar(200) NULL,
    SALE_EMPLOYEE_ID varchar(50) NULL,
    WAREHOUSE_ID varchar(50) NULL,
    DISCOUNT_CODE varchar(50) NULL,
    NAME varchar(200) NULL,
    SUPERVISOR varchar(50) NULL
);

CREATE TABLE T_ROUTE_X_T_CAT_USER (
    ROUTE_ID varchar(50) NOT NULL,
    USER_ID varchar(50) NOT NULL,
    PRIMARY KEY (ROUTE_ID, USER_ID)
);

CREATE VIEW V_ROUTE_X_T_CAT_USER AS SELECT ROUTE_ID, USER_ID FROM T_ROUTE_X_T_CAT_USER;

CREATE TABLE T_USER (
    USER_ID varchar(50) NOT NULL PRIMARY KEY,
    FIRST_NAME varchar(100) NULL,
    LAST_NAME varchar(100) NULL,
    USER_TYPE varchar(1) NULL,
    PASSWORD varchar(200) NULL
);

CREATE TABLE T_USER_X_T_SYSTEM_COMPANY (
    USER_ID varchar(50) NOT NULL,
    SYSTEM_COMPANY_ID varchar(50) NOT NULL,
    ROLE_ID varchar(50) NOT NULL,
    PRIMARY KEY (USER_ID, SYSTEM_COMPANY_ID, ROLE_ID)
);

CREATE TABLE T_PRIV_X_ROLE (
    ROLE_ID varchar(50) NOT NULL,
    PRIVILEGE_ID varchar(100) NOT NULL,
    PRIMARY KEY (ROLE_ID, PRIVILEGE_ID)
);

CREATE TABLE T_SYSTEM_COMPANY (
    SYSTEM_COMPANY_ID varchar(50) NOT NULL PRIMARY KEY,
    RECORD varchar(500) NULL
);

CREATE TABLE T_ESFA_LICENSES (
    LICENSE varchar(200) NOT NULL PRIMARY KEY,
    SYSTEM_COMPANY_ID varchar(50) NULL,
    ROUTE_ID varchar(50) NULL
);

CREATE TABLE T_CUSTOMER (
    CUSTOMER_ID varchar(50) NOT NULL PRIMARY KEY,
    NAME varchar(200) NULL,
    LATITUDE decimal(18, 6) NULL,
    LONGITUDE decimal(18, 6) NULL
);

CREATE TABLE T_CUSTOMERS_X_T_ROUTE (
    ROUTE_ID varchar(50) NOT NULL,
    CUSTOMER_ID varchar(50) NOT NULL,
    DAY_ varchar(2) NOT NULL,
    WEEK_ varchar(2) NOT NULL,
    PRIMARY KEY (ROUTE_ID, CUSTOMER_ID, DAY_, WEEK_)
);

CREATE TABLE T_KEY_PERFORMANCE_INDICATORS (
    ID int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    route_id varchar(50) NULL,
    curr_date datetime NULL,
    sale_employee_id varchar(50) NULL,
    customer_id varchar(50) NULL,
    latitude decimal(18, 6) NULL,
    longitude decimal(18, 6) NULL,
    total_invoices decimal(18, 2) NULL,
    total_sale_orders decimal(18, 2) NULL,
    total_cash decimal(18, 2) NULL,
    total_checks decimal(18, 2) NULL,
    total_deposits decimal(18, 2) NULL,
    coverage decimal(18, 4) NULL,
    effectiveness decimal(18, 4) NULL,
    drop_size_invoices decimal(18, 2) NULL,
    drop_size_sale_orders decimal(18, 2) NULL,
    duration decimal(18, 2) NULL
);

CREATE TABLE t_kpi_sales (
    DOC_ENTRY varchar(100) NOT NULL PRIMARY KEY,
    SYSTEM_COMPANY_ID varchar(50) NULL,
    DOC_NUM decimal(18, 0) NULL,
    DOC_TYPE varchar(1) NULL,
    CANCELED varchar(1) NULL,
    PRINTED varchar(1) NULL,
    DOC_DATE datetime NULL,
    DOC_DUE_DATE datetime NULL,
    CARD_CODE varchar(50) NULL,
    CARD_NAME varchar(200) NULL,
    DISC_SUM decimal(18, 2) NULL,
    DOC_TOTAL decimal(18, 2) NULL,
    PAID_TO_DATE decimal(18, 2) NULL,
    SLP_CODE varchar(50) NULL,
    CREATE_DATE datetime NULL,
    SERIES varchar(200) NULL,
    SERIE_TYPE varchar(50) NULL,
    LATITUDE decimal(18, 6) NULL,
    LONGITUDE decimal(18, 6) NULL
);

CREATE TABLE t_kpi_sales_row (
    DOC_ENTRY varchar(100) NOT NULL,
    LINE_NUM int NOT NULL,
    DOC_TYPE varchar(1) NULL,
    ITEM_CODE varchar(50) NULL,
    QUANTITY decimal(18, 2) NULL,
    PRICE decimal(18, 2) NULL,
    DISC_PRCNT decimal(18, 2) NULL,
    LINE_TOTAL decimal(18, 2) NULL,
    FAMILY_ID varchar(50) NULL,
    BRAND_ID varchar(50) NULL,
    FLAVOR_ID varchar(50) NULL,
    SELLING_UM varchar(50) NULL,
    STOCK_UM varchar(50) NULL,
    SELLING_QTY decimal(18, 2) NULL,
    PRIMARY KEY (DOC_ENTRY, LINE_NUM)
);

CREATE TABLE t_kpi_log (
    ID int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    CURR_DATE datetime NULL,
    CUSTOMER_ID varchar(50) NULL,
    DESCRIPTION varchar(200) NULL,
    EVENT_TYPE varchar(50) NULL,
    LATITUDE decimal(18, 6) NULL,
    LONGITUDE decimal(18, 6) NULL,
    ROUTE_ID varchar(50) NULL
);

CREATE TABLE T_NON_SALE_REASON (
    REASON_ID decimal(18, 0) NOT NULL PRIMARY KEY,
    DESCRIPTION varchar(200) NULL
);

CREATE TABLE T_ITEM (
    item_id varchar(50) NOT NULL PRIMARY KEY,
    description varchar(200) NULL,
    family_id varchar(50) NULL,
    family_dsc varchar(200) NULL
);

CREATE TABLE T_SALE_GOAL_X_SKU (
    RUTA varchar(50) NOT NULL,
    YEAR int NOT NULL,
    MONTH int NOT NULL,
    SKU varchar(50) NOT NULL,
    SKUD varchar(200) NULL,
    FAMILIA varchar(100) NULL,
    VENTA decimal(18, 2) NULL,
    OBJETIVO decimal(18, 2) NULL,
    PRIMARY KEY (RUTA, YEAR, MONTH, SKU)
);

CREATE TABLE T_SALE_GOAL_X_SKU_PARAM (
    YEAR int NOT NULL,
    MONTH int NOT NULL,
    ITEM varchar(50) NOT NULL,
    VALUE varchar(50) NULL,
    PRIMARY KEY (YEAR, MONTH, ITEM)
);

CREATE TABLE T_SALE_GOAL_SKU (
    YEAR int NOT NULL,
    MONTH int NOT NULL,
    TYPE varchar(50) NOT NULL,
    SKU varchar(50) NOT NULL,
    PRIMARY KEY (YEAR, MONTH, TYPE, SKU)
);

CREATE TABLE T_NOTIFICATION (
    ID int NOT NULL PRIMARY KEY,
    MESSAGE varchar(500) NULL,
    CREATE_DATE datetime NULL,
    USER_ID varchar(50) NULL,
    DELIVERED varchar(1) NULL
);

CREATE TABLE T_SHIPMENT_PRIORITY (
    ID int IDENTITY(1, 1) NOT NULL PRIMARY KEY,
    CLIENTE varchar(50) NULL,
    RUTA varchar(50) NULL,
    SYSTEM_COMPANY_ID varchar(50) NULL,
    EMBARQUE varchar(50) NULL,
    PRIORIDAD int NULL,
    FECHA datetime NULL
);
