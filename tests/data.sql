-- Test data: three shops (staff role 1 may access 1 and 2), two groups, three depts, five products,
-- sales in March and April of this year and on the last day of last year; transaction 4 is not
-- finished (TransactionStatusID 1) and must be left out, its comment line too; Extra Shot is sold as
-- a comment line, in transaction 3 with no discount detail.
SET NAMES utf8mb4;
SET @y = YEAR(CURDATE());
INSERT INTO productlevel VALUES (1, 'Shop A', 0), (2, 'Shop B', 0), (3, 'Shop C', 0);
INSERT INTO staffroleproductlevel VALUES (1, 1), (1, 2);
INSERT INTO productgroup VALUES (1, 'Food', 1, 0), (2, 'Drink', 1, 0);
INSERT INTO productdept VALUES (1, 'Rice', 1, 0), (2, 'Noodle', 1, 0), (3, 'Coffee', 2, 0);
INSERT INTO products VALUES (1, 'F01', 'Fried Rice', 1, 0), (2, 'F02', 'Rice Box', 1, 0), (3, 'N01', 'Pad Thai', 2, 0),
  (4, 'C01', 'Latte', 3, 0), (5, 'C02', 'Extra Shot', 3, 0);
INSERT INTO productprice VALUES (1, 50), (2, 22.5), (3, 30), (4, 10), (5, 10);
INSERT INTO ordertransaction VALUES
  (1, 1, 1, 101, 2, CONCAT(@y, '-03-05'), 0),
  (2, 1, 2, 102, 2, CONCAT(@y, '-03-20'), 0),
  (3, 1, 1, 103, 2, CONCAT(@y, '-04-01'), 0),
  (4, 1, 1, 0, 1, CONCAT(@y, '-03-10'), 0),
  (5, 1, 1, 105, 2, CONCAT(@y - 1, '-12-31'), 0);
INSERT INTO orderdetail VALUES
  (1, 1, 1, 1, 0, 2), (2, 1, 1, 3, 0, 2), (3, 1, 1, 4, 0, 5),
  (1, 2, 1, 1, 0, 1), (2, 2, 1, 2, 0, 4),
  (1, 3, 1, 4, 0, 4),
  (1, 4, 1, 3, 0, 10),
  (1, 5, 1, 3, 0, 5);
INSERT INTO ordercommentdetail VALUES (3, 1, 1, 5, 0), (1, 4, 1, 5, 3), (1, 3, 1, 5, 2);
INSERT INTO orderdiscountdetail VALUES
  (1, 1, 1, 1, 100, 100), (2, 1, 1, 3, 60, 60), (3, 1, 1, 4, 50, 50), (3, 1, 1, 5, 10, 10),
  (1, 2, 1, 1, 50, 50), (2, 2, 1, 2, 90, 90),
  (1, 3, 1, 4, 200, 200),
  (1, 4, 1, 3, 999, 999), (1, 4, 1, 5, 30, 30),
  (1, 5, 1, 3, 300, 300);
