-- Tables of IxdevikReceiptsContext for a fresh MariaDB database (the EF migrations only hold the changes
-- made after the production tables existed). Keys and cascades as the migrations and the model declare.
CREATE TABLE IF NOT EXISTS Users (
    UserID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Email VARCHAR(100) NULL,
    Password LONGTEXT NULL,
    FirstName LONGTEXT NULL,
    LastName LONGTEXT NULL,
    PrimaryUserID INT NOT NULL,
    NotifyOnWarrantyExpireDay BOOL NOT NULL,
    NotifyBeforeWarrantyExpireDay BOOL NOT NULL,
    DaysBeforeWarrantyNotice INT NOT NULL
);

CREATE TABLE IF NOT EXISTS Receipts (
    ReceiptId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    StoreName LONGTEXT NULL,
    PurchaseMethod LONGTEXT NULL,
    Date DATETIME NOT NULL,
    FOREIGN KEY (UserID) REFERENCES Users (UserID) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS Items (
    ItemId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ReceiptId INT NOT NULL,
    Name LONGTEXT NULL,
    DatePurchased DATETIME NULL,
    CreditCardWarrantyDate DATETIME NULL,
    ExtendedWarrantyDate DATETIME NULL,
    ManufacturerWarrantyDate DATETIME NULL,
    StoreReturnDate DATETIME NULL,
    FOREIGN KEY (ReceiptId) REFERENCES Receipts (ReceiptId) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS Images (
    ReceiptId INT NOT NULL,
    FileName VARCHAR(100) NOT NULL,
    `Order` INT NOT NULL,
    PRIMARY KEY (ReceiptId, FileName),
    FOREIGN KEY (ReceiptId) REFERENCES Receipts (ReceiptId) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS SharedUserPermissions (
    PrimaryUserID INT NOT NULL,
    SharedUserID INT NOT NULL,
    SharedUserEmail VARCHAR(100) NULL,
    PRIMARY KEY (PrimaryUserID, SharedUserID)
);

CREATE TABLE IF NOT EXISTS DeletedItems (
    ItemId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ItemName VARCHAR(100) NULL,
    ItemDescription VARCHAR(50) NULL,
    ItemPrice VARCHAR(50) NULL,
    ItemModelNumber VARCHAR(50) NULL,
    PurchaseDate DATETIME NULL,
    ReceiptImageName VARCHAR(50) NULL,
    ReceiptImageUpdatedAt DATETIME NULL,
    ItemImageName VARCHAR(50) NULL,
    ItemImageUpdatedAt DATETIME NULL,
    ItemRMA VARCHAR(50) NULL,
    DeviceCreatedAt DATETIME NULL,
    ItemDeleted BOOL NOT NULL,
    ItemDeleteSent BOOL NOT NULL
);

CREATE TABLE IF NOT EXISTS APILogRecords (
    APILogRecordId BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    RequestURL LONGTEXT NULL,
    RequestIPAddress LONGTEXT NULL,
    RequestTime DATETIME NULL,
    ResponseStatusCode INT NOT NULL
);
