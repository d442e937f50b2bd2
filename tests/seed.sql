-- Reference rows every test class starts with (loaded by DatabaseFixture after the schema).
INSERT INTO FIRM VALUES (1, 'Firm One', 'F1-', 0), (2, 'Firm Two', 'F2-', 0), (3, 'Closed firm', 'F3-', 1);
INSERT INTO SAREA VALUES (10, 1, 'Shop A', 0), (11, 1, 'Shop B', 0), (12, 1, 'Old shop', 1), (20, 2, 'Shop C', 0), (30, 3, 'Shop D', 0);
-- Profile 1 holds every right on every object, profile 2 none.
INSERT INTO SAUSER VALUES (1, 1, 'Admin', 1, 0, 0), (2, 1, 'Guest', 1, 1, 0), (3, 1, 'Inactive', 0, 0, 0),
  (4, 1, 'Area user', 1, 0, 1), (5, 2, 'No rights', 1, 0, 0);
INSERT INTO SAUSERSAREA VALUES (1, 10), (4, 20);
INSERT INTO SAUSERPVG SELECT o, 1, 8191 FROM generate_series(1, 13) o;
INSERT INTO COMPANY VALUES (100, 'Supplier Ltd', '1234567890', '12345678', 0), (101, 'No tax Ltd', ' ', '87654321', 0),
  (102, 'No reg Ltd', '111', '', 0), (103, 'Gone Ltd', '222', '333', 1);
INSERT INTO TAXGRP VALUES (1, 'VAT 20', 20), (2, 'No VAT', 0);
INSERT INTO UNIT VALUES (1, 'pcs'), (2, 'kg');
INSERT INTO GRP VALUES (1, NULL, NULL, 'Food', 0, 0), (2, 1, NULL, 'Dairy', 0, 0), (3, 99, NULL, 'Orphan', 0, 0),
  (4, 5, NULL, 'Ring A', 0, 0), (5, 4, NULL, 'Ring B', 0, 0), (6, 4, NULL, 'Under ring', 0, 0);
INSERT INTO ART VALUES (1, 2, 111, 'Milk', 1, 0, 0), (2, 2, 123, 'Cheese', 1, 0, 0), (3, 2, 130, 'Old milk', 1, 1, 0);
-- Template 1: '21', five digits of an article code, five digits of grams, a check digit.
INSERT INTO BARC VALUES (1, 2, '21CCCCCQQQQQX');
INSERT INTO PACK VALUES (1, 1, NULL, NULL, NULL, 1, NULL, 'Milk 1l', 1, 0, 1, 10, 1, 0, 0),
  (2, 2, 1, NULL, NULL, 2, NULL, 'Cheese by weight', 1, 3, 2, 30, 1, 0, 0),
  (3, 3, NULL, NULL, NULL, 1, NULL, 'Old milk 1l', 1, 0, 1, 10, 1, 0, 0);
INSERT INTO EXBARC VALUES (1, '4820000000011', 0, 0), (1, '4820000000028', 0, 0), (3, '4820000000035', 0, 0);
INSERT INTO PRCLEVEL VALUES (1, 'Retail', 0), (2, 'Wholesale', 0);
INSERT INTO PACKPRC VALUES (1, 1, 12.00, 10.00), (2, 2, 150.00, 140.00);
INSERT INTO WAREHOUSE VALUES (1, 'Main', 0);
INSERT INTO REST VALUES (10, 1, 1, 40), (10, 1, 2, 5500);
