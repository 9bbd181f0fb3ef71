-- The two databases of Point.MVC6 on this machine's MariaDB, with the first rows needed to log in.
-- Loading it again starts both afresh. Table and column names keep the code's case.

DROP DATABASE IF EXISTS PointSMS;
CREATE DATABASE PointSMS CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;
USE PointSMS;

-- The SMS relay's partners. CS_DB names the shop database, CS_Enc the protector purpose.
CREATE TABLE RenvoLorSMS (
  CS_ID varchar(50) NOT NULL PRIMARY KEY,
  CS_Pass varchar(100) NOT NULL,
  CS_Name varchar(100),
  CS_DB varchar(100) NOT NULL,
  CS_Enc varchar(100) NOT NULL,
  CS_AmtQty double NOT NULL DEFAULT 0,
  CS_Unit1 double NOT NULL DEFAULT 0,
  CS_Unit2 double NOT NULL DEFAULT 0,
  CS_STel varchar(20),
  CS_Tel1 varchar(20), CS_Tel2 varchar(20), CS_Tel3 varchar(20), CS_Tel4 varchar(20), CS_Tel5 varchar(20),
  CS_Tel6 varchar(20), CS_Tel7 varchar(20), CS_Tel8 varchar(20), CS_Tel9 varchar(20), CS_Tel10 varchar(20),
  CS_KakaoKey varchar(100),
  CS_Template varchar(50)
);

-- The relay's queues; the relay moves due rows into VELLARIA_SMS_LOG_yyyyMM / VELLARIA_MMS_LOG_yyyyMM.
CREATE TABLE VELLARIA_SMS (
  msg_id int unsigned NOT NULL AUTO_INCREMENT PRIMARY KEY,
  type varchar(2), status varchar(2), priority varchar(2),
  request_date datetime NOT NULL,
  sender varchar(20), receiver varchar(20), user_name varchar(100),
  contents varchar(2000), user_id varchar(50)
);

CREATE TABLE VELLARIA_MMS (
  msg_id int unsigned NOT NULL AUTO_INCREMENT PRIMARY KEY,
  type varchar(2), status varchar(2), priority varchar(2),
  request_date datetime NOT NULL,
  sender varchar(20), receiver varchar(20), user_name varchar(100),
  subject varchar(200), contents varchar(4000), user_id varchar(50)
);

INSERT INTO RenvoLorSMS (CS_ID, CS_Pass, CS_Name, CS_DB, CS_Enc, CS_AmtQty, CS_Unit1, CS_Unit2, CS_STel, CS_Tel1, CS_Tel2, CS_KakaoKey, CS_Template)
VALUES ('partner', 'partner', '포인트샵', 'PointShop', 'PointShop.Customer', 10000, 20, 50, '0212345678', '0212345678', '0298765432', 'head-office-key', 'SALE01');

DROP DATABASE IF EXISTS PointShop;
CREATE DATABASE PointShop CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;
USE PointShop;

-- Stores; store 1 is the head office.
CREATE TABLE Code_Conr (
  Conr_Code int NOT NULL PRIMARY KEY,
  Conr_Name varchar(100),
  Conr_aAmt double NOT NULL DEFAULT 0,
  Conr_aPoint double NOT NULL DEFAULT 0,
  Conr_cAmt double NOT NULL DEFAULT 0,
  Conr_cPoint double NOT NULL DEFAULT 0,
  Conr_Tel varchar(20),
  Conr_Kid varchar(100),
  Conr_PrintName varchar(100),
  Conr_Send varchar(1)
);

-- Staff; level "0" manages everyone.
CREATE TABLE Code_Sawon (
  Sawon_No int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Sawon_ID varchar(50) NOT NULL,
  Sawon_Pass varchar(100) NOT NULL,
  Sawon_Name varchar(100) NOT NULL,
  Sawon_Tel varchar(20),
  Sawon_Level varchar(1),
  Sawon_Conr int NOT NULL DEFAULT 0
);

-- Members; the personal fields hold protected payloads.
CREATE TABLE Customer (
  Cust_ID int NOT NULL PRIMARY KEY,
  Cust_Name varchar(1000) NOT NULL,
  Cust_Sex varchar(1),
  Cust_Sorl varchar(1),
  Cust_Bir varchar(1000),
  Cust_NewBir varchar(10),
  Cust_HTel varchar(1000),
  Cust_TelNum varchar(1000),
  Cust_Email varchar(200),
  Cust_Addr varchar(500),
  Cust_Addr1 varchar(1000),
  Cust_InDate varchar(10),
  Cust_VisDate varchar(10),
  Cust_Cnt int NOT NULL DEFAULT 0,
  Cust_Amt double NOT NULL DEFAULT 0,
  Cust_cAmt double NOT NULL DEFAULT 0,
  Cust_Misu double NOT NULL DEFAULT 0,
  Cust_Point double NOT NULL DEFAULT 0,
  Cust_PointAll double NOT NULL DEFAULT 0,
  Cust_Memo varchar(2000),
  Cust_Call varchar(1),
  Cust_Conr int NOT NULL DEFAULT 0
);

-- Sales; Tran_Amt is cash, Tran_cAmt card, Tran_Cust 0 a sale without a member.
CREATE TABLE Sale_Tran (
  Tran_No int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Tran_Date varchar(10),
  Tran_Time varchar(8),
  Tran_Gubun varchar(1),
  Tran_Conr int NOT NULL DEFAULT 0,
  Tran_Cust int NOT NULL DEFAULT 0,
  Tran_Sawon int NOT NULL DEFAULT 0,
  Tran_Amt double NOT NULL DEFAULT 0,
  Tran_cAmt double NOT NULL DEFAULT 0,
  Tran_Misu double NOT NULL DEFAULT 0,
  Tran_Point double NOT NULL DEFAULT 0,
  Tran_pPoint double NOT NULL DEFAULT 0,
  Tran_Memo varchar(1000)
);

CREATE TABLE Cust_Memo (
  Memo_No int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Memo_Cust int NOT NULL,
  Memo_Date varchar(10),
  Memo_Text varchar(2000)
);

INSERT INTO Code_Conr VALUES (1, '본사', 1000, 10, 1000, 5, '0212345678', 'store1-key', '포인트샵 본점', '0');
INSERT INTO Code_Sawon (Sawon_ID, Sawon_Pass, Sawon_Name, Sawon_Tel, Sawon_Level, Sawon_Conr)
VALUES ('admin', 'admin', '관리자', '01000000000', '0', 1);
