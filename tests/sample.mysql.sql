DROP VIEW IF EXISTS order_totals; DROP PROCEDURE IF EXISTS orders_of;
DROP TABLE IF EXISTS orders; DROP TABLE IF EXISTS customers;
CREATE TABLE customers (id INT PRIMARY KEY, name VARCHAR(50) NOT NULL, city VARCHAR(50));
CREATE TABLE orders (id INT PRIMARY KEY, customer_id INT NOT NULL, amount DECIMAL(10,2),
  FOREIGN KEY (customer_id) REFERENCES customers(id));
INSERT INTO customers VALUES (1,'Ann','Oslo'),(2,'Bob','Rome'),(3,'Cy','Oslo');
INSERT INTO orders VALUES (10,1,5.50),(11,1,7.25),(12,2,3.00);
CREATE VIEW order_totals AS SELECT customer_id, SUM(amount) AS total FROM orders GROUP BY customer_id;
CREATE PROCEDURE orders_of(IN cust INT) SELECT * FROM orders WHERE customer_id = cust;
