-- Seed for the SQL Server stand-in: the source database the backup jobs read.
CREATE DATABASE [SalesDb]
GO
USE [SalesDb]
GO
CREATE SCHEMA [sales] AUTHORIZATION [dbo]
GO
CREATE TABLE [dbo].[Customers] (
  [Id] int NOT NULL IDENTITY(1,1),
  [Name] nvarchar(100) NOT NULL,
  [Code] varchar(20) NULL,
  [IsActive] bit NOT NULL CONSTRAINT [DF_Customers_IsActive] DEFAULT ((1)),
  [Balance] money NULL,
  [Created] datetime NOT NULL DEFAULT (getdate()),
  [Birthday] date NULL,
  [Token] uniqueidentifier NULL,
  [Photo] varbinary(max) NULL,
  CONSTRAINT [PK_Customers] PRIMARY KEY CLUSTERED ([Id])
)
GO
CREATE TABLE [sales].[Orders] (
  [OrderId] bigint NOT NULL IDENTITY(100,10),
  [CustomerId] int NOT NULL,
  [Amount] decimal(18, 2) NOT NULL CONSTRAINT [DF_Orders_Amount] DEFAULT ((0)),
  [Rate] float NULL,
  [Note] nvarchar(max) NULL,
  [Placed] datetime NOT NULL,
  CONSTRAINT [PK_Orders] PRIMARY KEY CLUSTERED ([OrderId]),
  CONSTRAINT [FK_Orders_Customers] FOREIGN KEY ([CustomerId]) REFERENCES [dbo].[Customers] ([Id])
)
GO
CREATE NONCLUSTERED INDEX [IX_Orders_CustomerId] ON [sales].[Orders] ([CustomerId], [Placed] DESC)
GO
CREATE STATISTICS [ST_Orders_Placed] ON [sales].[Orders] ([Placed]) WHERE [Placed] > '20230101'
GO
CREATE VIEW [dbo].[BigOrders] AS SELECT [OrderId], [Amount] FROM [sales].[Orders] WHERE [Amount] > 100
GO
CREATE PROCEDURE [sales].[OrdersOf] @customerId int, @minimum decimal(18, 2) = 0 AS SELECT [OrderId] FROM [sales].[Orders] WHERE [CustomerId] = @customerId AND [Amount] >= @minimum
GO
CREATE FUNCTION [dbo].[Twice](@x int) RETURNS int AS BEGIN RETURN @x * 2 END
GO
SET IDENTITY_INSERT [dbo].[Customers] ON
INSERT INTO [dbo].[Customers] ([Id], [Name], [Code], [IsActive], [Balance], [Created], [Birthday], [Token], [Photo]) VALUES
  (1, N'O''Neil & Sons', 'ON-1', 1, 1250.75, '2020-01-02 03:04:05.123', '1980-05-17', '6F9619FF-8B86-D011-B42D-00C04FC964FF', 0x0102FF),
  (2, N'Zoë Müller – Köln', NULL, 0, NULL, '2021-12-31 23:59:59.997', NULL, NULL, NULL),
  (3, N'Иван "Ivan" Petrov', 'IP-3', 1, -10.5, '2022-06-15 12:00:00', '1999-12-31', 'A0EEBC99-9C0B-4EF8-BB6D-6BB9BD380A11', 0x)
SET IDENTITY_INSERT [dbo].[Customers] OFF
GO
INSERT INTO [sales].[Orders] ([CustomerId], [Amount], [Rate], [Note], [Placed]) VALUES
  (1, 99.99, 0.25, N'first order', '2023-03-01 10:00:00'),
  (1, 1234567.89, -1.5E+10, NULL, '2023-03-02 11:30:00'),
  (3, 0.01, NULL, N'multi
line ''quoted'' note', '2024-02-29 00:00:00')
GO
