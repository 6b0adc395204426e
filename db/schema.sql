-- Tables and columns that the Product Top Sale page and its classes read.
SET NAMES utf8mb4;

CREATE TABLE productlevel (
  ProductLevelID INT NOT NULL PRIMARY KEY,
  ProductLevelName VARCHAR(100) NOT NULL,
  deleted TINYINT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

-- The shops (product levels) that each staff role may access.
CREATE TABLE staffroleproductlevel (
  StaffRoleID INT NOT NULL,
  ProductLevelID INT NOT NULL,
  PRIMARY KEY (StaffRoleID, ProductLevelID)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE productgroup (
  ProductGroupID INT NOT NULL PRIMARY KEY,
  ProductGroupName VARCHAR(100) NOT NULL,
  ProductLevelID INT NOT NULL DEFAULT 0,
  deleted TINYINT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE productdept (
  ProductDeptID INT NOT NULL PRIMARY KEY,
  ProductDeptName VARCHAR(100) NOT NULL,
  ProductGroupID INT NOT NULL,
  deleted TINYINT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE products (
  ProductID INT NOT NULL PRIMARY KEY,
  ProductCode VARCHAR(50) NOT NULL,
  ProductName VARCHAR(200) NOT NULL,
  ProductDeptID INT NOT NULL,
  deleted TINYINT NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE productprice (
  ProductID INT NOT NULL PRIMARY KEY,
  ProductPrice DECIMAL(18,4) NOT NULL DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE property (
  CurrencyFormat VARCHAR(50) NOT NULL,
  QtyFormat VARCHAR(50) NOT NULL
) DEFAULT CHARSET=utf8mb4;
INSERT INTO property (CurrencyFormat, QtyFormat) VALUES ('#,##0.00', '#,##0');

CREATE TABLE ordertransaction (
  TransactionID INT NOT NULL,
  ComputerID INT NOT NULL,
  ShopID INT NOT NULL,
  ReceiptID INT NOT NULL DEFAULT 0,
  TransactionStatusID INT NOT NULL DEFAULT 0,
  SaleDate DATE NOT NULL,
  Deleted TINYINT NOT NULL DEFAULT 0,
  PRIMARY KEY (TransactionID, ComputerID)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE orderdetail (
  OrderDetailID INT NOT NULL,
  TransactionID INT NOT NULL,
  ComputerID INT NOT NULL,
  ProductID INT NOT NULL,
  ProductSetType INT NOT NULL DEFAULT 0,
  Amount DECIMAL(18,4) NOT NULL DEFAULT 0,
  PRIMARY KEY (OrderDetailID, TransactionID, ComputerID)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE ordercommentdetail (
  OrderDetailID INT NOT NULL,
  TransactionID INT NOT NULL,
  ComputerID INT NOT NULL,
  CommentID INT NOT NULL,
  Amount DECIMAL(18,4) NOT NULL DEFAULT 0,
  PRIMARY KEY (OrderDetailID, TransactionID, ComputerID, CommentID)
) DEFAULT CHARSET=utf8mb4;

-- One row for each order line and each comment line (FoodID is the ProductID or the CommentID).
CREATE TABLE orderdiscountdetail (
  OrderDetailID INT NOT NULL,
  TransactionID INT NOT NULL,
  ComputerID INT NOT NULL,
  FoodID INT NOT NULL,
  SalePrice DECIMAL(18,4) NOT NULL DEFAULT 0,
  TotalRetailPrice DECIMAL(18,4) NOT NULL DEFAULT 0,
  PRIMARY KEY (OrderDetailID, TransactionID, ComputerID, FoodID)
) DEFAULT CHARSET=utf8mb4;
