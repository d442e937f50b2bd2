-- Sample data for example/Program.cs: the rows one cash-out order needs.
INSERT INTO FIRM VALUES (1, 'Sample Trading', 'ST-', 0);
INSERT INTO SAREA VALUES (1, 1, 'Main shop', 0);
-- User 1 (profile 1) works in sales area 1.
INSERT INTO SAUSER VALUES (1, 1, 'Cashier', 1, 0, 0);
INSERT INTO SAUSERSAREA VALUES (1, 1);
-- Profile 1 on CashOutOrder (12): Create 1 + DocModify 2 + Edit 8 + Close 128 = 139.
INSERT INTO SAUSERPVG VALUES (12, 1, 139);
INSERT INTO COMPANY VALUES (1, 'Dairy Supplier Ltd', '1234567890', '12345678', 0);
INSERT INTO TAXGRP VALUES (1, 'VAT 20', 20);
-- The article (group 1 is not needed here) whose pack price the order pays.
INSERT INTO UNIT VALUES (1, 'pcs');
INSERT INTO ART VALUES (1, 1, 111, 'Milk', 1, 0, 0);
INSERT INTO PACK VALUES (1, 1, NULL, NULL, NULL, 1, NULL, 'Milk 1l', 1, 0, 1, 10, 1, 0, 0);
INSERT INTO PRCLEVEL VALUES (1, 'Retail', 0);
INSERT INTO PACKPRC VALUES (1, 1, 12.50, 10.00);
