-- The example table that the start command creates in the SQL Server stand-in.
CREATE TABLE Customer
(
    CustomerID int IDENTITY(1,1) PRIMARY KEY,
    Name nvarchar(100) NOT NULL,
    Email nvarchar(250) NULL,
    Balance decimal(10,2) DEFAULT 0
)
GO
