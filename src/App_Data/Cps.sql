-- Cps database: the tables behind Application.Dal.DataModel (CpsEntities), the table types and
-- stored procedures the controllers call, and the master data the jobs start from.

CREATE TABLE [dbo].[A_U_Management] (
    [UserID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [FirstName] nvarchar(max) NULL,
    [LastName] nvarchar(max) NULL,
    [UserName] nvarchar(max) NULL,
    [Email] nvarchar(max) NULL,
    [PhoneNumber] nvarchar(max) NULL,
    [DateofBirth] datetime NULL,
    [UserRole] int NULL
);
GO

CREATE TABLE [dbo].[AttendanceMst] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [EmpId] nvarchar(max) NULL,
    [EmpName] nvarchar(max) NULL,
    [PunchDate] datetime NULL,
    [FirstIn] nvarchar(max) NULL,
    [EarlyIn] nvarchar(max) NULL,
    [LateIn] nvarchar(max) NULL,
    [BreakOut] nvarchar(max) NULL,
    [BreakIn] nvarchar(max) NULL,
    [TotalBreak] nvarchar(max) NULL,
    [ExtraBreak] nvarchar(max) NULL,
    [LastOut] nvarchar(max) NULL,
    [EarlyOut] nvarchar(max) NULL,
    [LateOut] nvarchar(max) NULL,
    [GrossHours] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[Biometric] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserID] nvarchar(max) NULL,
    [UserName] nvarchar(max) NULL,
    [TemplateOne] nvarchar(max) NULL,
    [TemplateTwo] nvarchar(max) NULL,
    [Shift] nvarchar(max) NULL,
    [LastUpdate] datetime NULL
);
GO

CREATE TABLE [dbo].[BranchTransaction] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SubGroupCode] nvarchar(max) NULL,
    [BranchId] int NULL,
    [FinancialYear] nvarchar(max) NULL,
    [CreditBalance] decimal(18,2) NULL,
    [DebitBalance] decimal(18,2) NULL
);
GO

CREATE TABLE [dbo].[CashBookClosing] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CashBookClosingDate] nvarchar(max) NULL,
    [CurrentBankBalance] decimal(18,2) NULL
);
GO

CREATE TABLE [dbo].[ContraEntryCreditDetail] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ContraEntryNumber] int NULL,
    [ContraEntryDate] datetime NULL,
    [CreditToAccountId] nvarchar(max) NULL,
    [CreditToAccountName] nvarchar(max) NULL,
    [CreditAmount] decimal(18,2) NULL,
    [CreditAccountCurrentBalance] decimal(18,2) NULL,
    [Narration] nvarchar(max) NULL,
    [VoucherType] nvarchar(max) NULL,
    [name] nvarchar(max) NULL,
    [adharnum] nvarchar(max) NULL,
    [pannum] nvarchar(max) NULL,
    [mobnum] nvarchar(max) NULL,
    [email] nvarchar(max) NULL,
    [areapin] nvarchar(max) NULL,
    [address] nvarchar(max) NULL,
    [modeofpayment] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[ContraEntryDebitDetail] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ContraEntryNumber] int NULL,
    [ContraEntryDate] datetime NULL,
    [DebitByAccountId] nvarchar(max) NULL,
    [DebitByAccountName] nvarchar(max) NULL,
    [DebitAmount] decimal(18,2) NULL,
    [DebitAccountCurrentBalance] decimal(18,2) NULL,
    [Narration] nvarchar(max) NULL,
    [VoucherType] nvarchar(max) NULL,
    [name] nvarchar(max) NULL,
    [adharnum] nvarchar(max) NULL,
    [pannum] nvarchar(max) NULL,
    [mobnum] nvarchar(max) NULL,
    [email] nvarchar(max) NULL,
    [areapin] nvarchar(max) NULL,
    [address] nvarchar(max) NULL,
    [modeofpayment] nvarchar(max) NULL,
    [payingfor] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[contrafolderdetail] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Contranumber] nvarchar(max) NULL,
    [FileName] nvarchar(max) NULL,
    [FileBlobLink] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[DepreciationOfAsset] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AssetsSubHead] nvarchar(max) NULL,
    [AssetsMajorHead] nvarchar(max) NULL,
    [RateofDepreciation] decimal(18,2) NULL,
    [OpeningBalance] decimal(18,2) NULL,
    [Additions] decimal(18,2) NULL,
    [DepreciationAmount] decimal(18,2) NULL,
    [BalanceBeforeDepreciation] decimal(18,2) NULL,
    [BalanceAfterDepreciation] decimal(18,2) NULL
);
GO

CREATE TABLE [dbo].[DocumentUpload] (
    [DocumentID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [FileName] nvarchar(max) NULL,
    [image] varbinary(max) NULL
);
GO

CREATE TABLE [dbo].[Emp_BasicInformation_Details] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [EmpUniqueId] nvarchar(max) NULL,
    [EmpName] nvarchar(max) NULL,
    [EmployeeNumber] nvarchar(max) NULL,
    [MobileNumber] nvarchar(max) NULL,
    [DateofBirth] datetime NULL,
    [Address] nvarchar(max) NULL,
    [District] nvarchar(max) NULL,
    [Qualification] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[EnquiryForm] (
    [EFId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SLNum] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[EnquiryFormPDF] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [EQFormNum] nvarchar(max) NULL,
    [EFPdf] varbinary(max) NULL
);
GO

CREATE TABLE [dbo].[FacultyImage] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [FacultyID] nvarchar(max) NULL,
    [Documents] varbinary(max) NULL
);
GO

CREATE TABLE [dbo].[FacultyMaster] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [FacultyName] nvarchar(max) NULL,
    [ContactNo] nvarchar(max) NULL,
    [DateOfBirth] datetime NULL,
    [EmailId] nvarchar(max) NULL,
    [Experience] nvarchar(max) NULL,
    [Interests] nvarchar(max) NULL,
    [Languages] nvarchar(max) NULL,
    [Qualification] nvarchar(max) NULL,
    [Skills] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[FeeCategoryMaster] (
    [CategoryId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CategoryName] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[FeeMaster] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Standed] nvarchar(max) NULL,
    [CategoryId] int NULL,
    [Amount] decimal(18,2) NULL
);
GO

CREATE TABLE [dbo].[FinancialYearMaster] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [FinancialYear] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[InOutData] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [EmpId] nvarchar(max) NULL,
    [EmpName] nvarchar(max) NULL,
    [InOne] nvarchar(max) NULL,
    [OutOne] nvarchar(max) NULL,
    [InTwo] nvarchar(max) NULL,
    [OutTwo] nvarchar(max) NULL,
    [InThree] nvarchar(max) NULL,
    [OutThree] nvarchar(max) NULL,
    [LastUpdate] datetime NULL
);
GO

CREATE TABLE [dbo].[JournalEntryCreditDetail] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [JournalEntryNumber] int NULL,
    [JournalEntryDate] nvarchar(max) NULL,
    [CreditToAccountId] nvarchar(max) NULL,
    [CreditToAccountName] nvarchar(max) NULL,
    [CreditAmount] decimal(18,2) NULL,
    [CreditAccountCurrentBalance] decimal(18,2) NULL,
    [Narration] nvarchar(max) NULL,
    [VoucherType] nvarchar(max) NULL,
    [fy] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[JournalEntryDebitDetail] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [JournalEntryNumber] int NULL,
    [JournalEntryDate] nvarchar(max) NULL,
    [DebitByAccountId] nvarchar(max) NULL,
    [DebitByAccountName] nvarchar(max) NULL,
    [DebitAmount] decimal(18,2) NULL,
    [DebitAccountCurrentBalance] decimal(18,2) NULL,
    [Narration] nvarchar(max) NULL,
    [VoucherType] nvarchar(max) NULL,
    [fy] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[MajorGroupMaster] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MajorGroupCode] nvarchar(max) NULL,
    [MajorGroup] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[MinorGroupMaster] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MinorGroupCode] nvarchar(max) NULL,
    [MinorGroup] nvarchar(max) NULL,
    [ParentId] nvarchar(max) NULL,
    [FinancialYear] nvarchar(max) NULL,
    [OpeningBalance] decimal(18,2) NULL,
    [CreditBalance] decimal(18,2) NULL,
    [DebitBalance] decimal(18,2) NULL,
    [Flag] bit NULL
);
GO

CREATE TABLE [dbo].[OnlineDonation] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TransactionId] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[PaymentCreditDetail] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PaymentNumber] int NULL,
    [PaymentDate] nvarchar(max) NULL,
    [CreditToAccountId] nvarchar(max) NULL,
    [CreditToAccountName] nvarchar(max) NULL,
    [CreditAmount] decimal(18,2) NULL,
    [CreditAccountCurrentBalance] decimal(18,2) NULL,
    [RemittanceDate] nvarchar(max) NULL,
    [ChequeNumber] nvarchar(max) NULL,
    [DDNumber] nvarchar(max) NULL,
    [Narration] nvarchar(max) NULL,
    [address] nvarchar(max) NULL,
    [areapin] nvarchar(max) NULL,
    [mobnum] nvarchar(max) NULL,
    [pannum] nvarchar(max) NULL,
    [adharnum] nvarchar(max) NULL,
    [name] nvarchar(max) NULL,
    [email] nvarchar(max) NULL,
    [modeofpayment] nvarchar(max) NULL,
    [vouchernumber] nvarchar(max) NULL,
    [Fy] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[PaymentDebitDetail] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PaymentNumber] int NULL,
    [PaymentDate] nvarchar(max) NULL,
    [DebitByAccountId] nvarchar(max) NULL,
    [DebitByAccountName] nvarchar(max) NULL,
    [DebitAmount] decimal(18,2) NULL,
    [DebitAccountCurrentBalance] decimal(18,2) NULL,
    [RemittanceDate] nvarchar(max) NULL,
    [ChequeNumber] nvarchar(max) NULL,
    [DDNumber] nvarchar(max) NULL,
    [Narration] nvarchar(max) NULL,
    [address] nvarchar(max) NULL,
    [areapin] nvarchar(max) NULL,
    [mobnum] nvarchar(max) NULL,
    [pannum] nvarchar(max) NULL,
    [adharnum] nvarchar(max) NULL,
    [name] nvarchar(max) NULL,
    [email] nvarchar(max) NULL,
    [modeofpayment] nvarchar(max) NULL,
    [deductionamount] nvarchar(max) NULL,
    [vouchernumber] nvarchar(max) NULL,
    [Fy] nvarchar(max) NULL,
    [RealisationDate] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[paymentfolderdetail] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Paymentnumber] nvarchar(max) NULL,
    [FileName] nvarchar(max) NULL,
    [FileBlobLink] nvarchar(max) NULL,
    [CreatedOn] datetime NULL,
    [ByteArray] varbinary(max) NULL
);
GO

CREATE TABLE [dbo].[ProgressReport] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SID] nvarchar(max) NULL,
    [Month] nvarchar(max) NULL,
    [Standard] nvarchar(max) NULL,
    [Subject1] int NULL,
    [Subject2] int NULL,
    [Subject3] int NULL,
    [Subject4] int NULL,
    [Subject5] int NULL,
    [Subject6] int NULL,
    [Subject7] int NULL,
    [GradeToDate1] nvarchar(max) NULL,
    [GradeToDate2] nvarchar(max) NULL,
    [GradeToDate3] nvarchar(max) NULL,
    [GradeToDate4] nvarchar(max) NULL,
    [GradeToDate5] nvarchar(max) NULL,
    [GradeToDate6] nvarchar(max) NULL,
    [GradeToDate7] nvarchar(max) NULL,
    [Behavior1] nvarchar(max) NULL,
    [Behavior2] nvarchar(max) NULL,
    [Behavior3] nvarchar(max) NULL,
    [Behavior4] nvarchar(max) NULL,
    [Behavior5] nvarchar(max) NULL,
    [Behavior6] nvarchar(max) NULL,
    [Behavior7] nvarchar(max) NULL,
    [AssignmentsCompletedThisMonth1] nvarchar(max) NULL,
    [AssignmentsCompletedThisMonth2] nvarchar(max) NULL,
    [AssignmentsCompletedThisMonth3] nvarchar(max) NULL,
    [AssignmentsCompletedThisMonth4] nvarchar(max) NULL,
    [AssignmentsCompletedThisMonth5] nvarchar(max) NULL,
    [AssignmentsCompletedThisMonth6] nvarchar(max) NULL,
    [AssignmentsCompletedThisMonth7] nvarchar(max) NULL,
    [AcademicTrend1] nvarchar(max) NULL,
    [AcademicTrend2] nvarchar(max) NULL,
    [AcademicTrend3] nvarchar(max) NULL,
    [AcademicTrend4] nvarchar(max) NULL,
    [AcademicTrend5] nvarchar(max) NULL,
    [AcademicTrend6] nvarchar(max) NULL,
    [AcademicTrend7] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[ReceiptCreditDetail] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ReceiptNumber] int NULL,
    [ReceiptDate] nvarchar(max) NULL,
    [CreditToAccountId] nvarchar(max) NULL,
    [CreditToAccountName] nvarchar(max) NULL,
    [CreditAmount] decimal(18,2) NULL,
    [CreditAccountCurrentBalance] decimal(18,2) NULL,
    [RemittanceDate] nvarchar(max) NULL,
    [ChequeNumber] nvarchar(max) NULL,
    [DDNumber] nvarchar(max) NULL,
    [Narration] nvarchar(max) NULL,
    [address] nvarchar(max) NULL,
    [areapin] nvarchar(max) NULL,
    [mobnum] nvarchar(max) NULL,
    [pannum] nvarchar(max) NULL,
    [adharnum] nvarchar(max) NULL,
    [name] nvarchar(max) NULL,
    [email] nvarchar(max) NULL,
    [modeofpayment] nvarchar(max) NULL,
    [Fy] nvarchar(max) NULL,
    [RealisationDate] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[ReceiptDebitDetail] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ReceiptNumber] int NULL,
    [ReceiptDate] nvarchar(max) NULL,
    [DebitByAccountId] nvarchar(max) NULL,
    [DebitByAccountName] nvarchar(max) NULL,
    [DebitAmount] decimal(18,2) NULL,
    [DebitAccountCurrentBalance] decimal(18,2) NULL,
    [RemittanceDate] nvarchar(max) NULL,
    [ChequeNumber] nvarchar(max) NULL,
    [DDNumber] nvarchar(max) NULL,
    [Narration] nvarchar(max) NULL,
    [address] nvarchar(max) NULL,
    [areapin] nvarchar(max) NULL,
    [mobnum] nvarchar(max) NULL,
    [pannum] nvarchar(max) NULL,
    [adharnum] nvarchar(max) NULL,
    [name] nvarchar(max) NULL,
    [email] nvarchar(max) NULL,
    [modeofpayment] nvarchar(max) NULL,
    [Fy] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[recieptfolderdetail] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Recieptnumber] nvarchar(max) NULL,
    [FileName] nvarchar(max) NULL,
    [FileBlobLink] nvarchar(max) NULL,
    [CreatedOn] datetime NULL,
    [ByteArray] varbinary(max) NULL
);
GO

CREATE TABLE [dbo].[RoleMaster] (
    [RoleID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RoleName] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[SubHeadMaster] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SubHeadCode] nvarchar(max) NULL,
    [SubHead] nvarchar(max) NULL,
    [MinorHeadCode] nvarchar(max) NULL,
    [MajorHeadCode] nvarchar(max) NULL,
    [CrOpeningBalance] decimal(18,2) NULL,
    [DrOpeningBalance] decimal(18,2) NULL,
    [CreditBalance] decimal(18,2) NULL,
    [DebitBalance] decimal(18,2) NULL,
    [Flag] bit NULL
);
GO

CREATE TABLE [dbo].[SubjectMaster] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Subject] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[Table_RoomHistory] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [applicationNumber] nvarchar(max) NULL,
    [applicantName] nvarchar(max) NULL,
    [RoomSubHeadCode] nvarchar(max) NULL,
    [RoomName] nvarchar(max) NULL,
    [IsVacent] bit NULL,
    [CreatedOn] datetime NULL,
    [aadhaarNumber] nvarchar(max) NULL,
    [addmissionFeePaid] nvarchar(max) NULL,
    [addmissionReason] nvarchar(max) NULL,
    [advanceDepositPaid] nvarchar(max) NULL,
    [age] nvarchar(max) NULL,
    [bloodGroup] nvarchar(max) NULL,
    [bloodPressure] nvarchar(max) NULL,
    [caste] nvarchar(max) NULL,
    [childrenAge] nvarchar(max) NULL,
    [dateOfAdmissionToAshram] nvarchar(max) NULL,
    [dateofbirth] nvarchar(max) NULL,
    [dateOfDepartureFromAshram] nvarchar(max) NULL,
    [dateOfGivingApplication] nvarchar(max) NULL,
    [diabeticsLevel] nvarchar(max) NULL,
    [generalHealth] nvarchar(max) NULL,
    [handicapped] nvarchar(max) NULL,
    [heartDisease] nvarchar(max) NULL,
    [jointProblem] nvarchar(max) NULL,
    [mobileNumber] nvarchar(max) NULL,
    [otherProblems] nvarchar(max) NULL,
    [presentAddress] nvarchar(max) NULL,
    [refundDetails] nvarchar(max) NULL,
    [relativesAddress] nvarchar(max) NULL,
    [religion] nvarchar(max) NULL,
    [spouseAddress] nvarchar(max) NULL,
    [toHomeforElders] nvarchar(max) NULL,
    [wetherMarried] nvarchar(max) NULL,
    [saveRoomData] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[tbl_AllReceiptsAndPayments] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TransactionNumber] int NULL,
    [VoucherType] nvarchar(max) NULL,
    [DebitORCredit] nvarchar(max) NULL,
    [AccountId] nvarchar(max) NULL,
    [Amount] decimal(18,2) NULL,
    [BranchId] int NULL,
    [TransDate] datetime NULL
);
GO

CREATE TABLE [dbo].[tbl_Attendance] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Sid] nvarchar(max) NULL,
    [Standard] nvarchar(max) NULL,
    [date] datetime NULL
);
GO

CREATE TABLE [dbo].[tbl_Emp_reg_img] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [empId] nvarchar(max) NULL,
    [bloblink] nvarchar(max) NULL
);
GO

CREATE TABLE [dbo].[tbl_OBCB] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AccountID] nvarchar(max) NULL,
    [AccountName] nvarchar(max) NULL,
    [FinancialYear] nvarchar(max) NULL,
    [OpeningBalance] decimal(18,2) NULL,
    [ClosingBalance] decimal(18,2) NULL,
    [Status] bit NULL
);
GO

CREATE TABLE [dbo].[tbl_RecPayEditDetails] (
    [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [VoucherNumber] int NULL,
    [VoucherType] nvarchar(max) NULL,
    [ChangedAmt] nvarchar(max) NULL,
    [Ename] nvarchar(max) NULL,
    [Ereason] nvarchar(max) NULL,
    [CreatedOn] datetime NULL
);
GO

CREATE TABLE [dbo].[tbl_UploadGalleryImages] (
    [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [bloblink] nvarchar(max) NULL,
    [imagename] nvarchar(max) NULL,
    [createdOn] datetime NULL
);
GO

CREATE TYPE [dbo].[ReceiptCreditList] AS TABLE (
    [ReceiptNumber] int NULL,
    [CreditToAccountId] nvarchar(max) NULL,
    [CreditAmount] decimal(18,2) NULL,
    [CreditAccountCurrentBalance] decimal(18,2) NULL,
    [ReceiptDate] nvarchar(max) NULL,
    [RemittanceDate] nvarchar(max) NULL,
    [VoucherType] nvarchar(max) NULL,
    [IndexId] int NULL
);
GO

CREATE TYPE [dbo].[ReceiptDebitList] AS TABLE (
    [ReceiptNumber] int NULL,
    [DebitToAccountId] nvarchar(max) NULL,
    [DebitAmount] decimal(18,2) NULL,
    [DebitAccountCurrentBalance] decimal(18,2) NULL,
    [ReceiptDate] nvarchar(max) NULL,
    [RemittanceDate] nvarchar(max) NULL,
    [VoucherType] nvarchar(max) NULL,
    [IndexId] int NULL
);
GO

CREATE TYPE [dbo].[PaymentCreditList] AS TABLE (
    [PaymentNumber] int NULL,
    [CreditToAccountId] nvarchar(max) NULL,
    [CreditAmount] decimal(18,2) NULL,
    [CreditAccountCurrentBalance] decimal(18,2) NULL,
    [PaymentDate] nvarchar(max) NULL,
    [RemittanceDate] nvarchar(max) NULL,
    [VoucherType] nvarchar(max) NULL,
    [IndexId] int NULL
);
GO

CREATE TYPE [dbo].[PaymentDebitList] AS TABLE (
    [PaymentNumber] int NULL,
    [DebitToAccountId] nvarchar(max) NULL,
    [DebitAmount] decimal(18,2) NULL,
    [DebitAccountCurrentBalance] decimal(18,2) NULL,
    [PaymentDate] nvarchar(max) NULL,
    [RemittanceDate] nvarchar(max) NULL,
    [VoucherType] nvarchar(max) NULL,
    [IndexId] int NULL
);
GO

CREATE TYPE [dbo].[JournalEntryCreditList] AS TABLE (
    [JournalEntryNumber] int NULL,
    [CreditToAccountId] nvarchar(max) NULL,
    [CreditAmount] decimal(18,2) NULL,
    [CreditAccountCurrentBalance] decimal(18,2) NULL,
    [JournalEntryDate] nvarchar(max) NULL,
    [RemittanceDate] nvarchar(max) NULL,
    [VoucherType] nvarchar(max) NULL,
    [IndexId] int NULL
);
GO

CREATE TYPE [dbo].[JournalEntryDebitList] AS TABLE (
    [JournalEntryNumber] int NULL,
    [DebitToAccountId] nvarchar(max) NULL,
    [DebitAmount] decimal(18,2) NULL,
    [DebitAccountCurrentBalance] decimal(18,2) NULL,
    [JournalEntryDate] nvarchar(max) NULL,
    [RemittanceDate] nvarchar(max) NULL,
    [VoucherType] nvarchar(max) NULL,
    [IndexId] int NULL
);
GO

CREATE TYPE [dbo].[ContraEntryCreditList] AS TABLE (
    [ContraNumber] int NULL,
    [CreditToAccountId] nvarchar(max) NULL,
    [CreditAmount] decimal(18,2) NULL,
    [CreditAccountCurrentBalance] decimal(18,2) NULL,
    [ContraEntryDate] nvarchar(max) NULL,
    [RemittanceDate] nvarchar(max) NULL,
    [VoucherType] nvarchar(max) NULL,
    [IndexId] int NULL
);
GO

CREATE TYPE [dbo].[ContraEntryDebitList] AS TABLE (
    [ContraEntryNumber] int NULL,
    [DebitToAccountId] nvarchar(max) NULL,
    [DebitAmount] decimal(18,2) NULL,
    [DebitAccountCurrentBalance] decimal(18,2) NULL,
    [ContraEntryDate] nvarchar(max) NULL,
    [RemittanceDate] nvarchar(max) NULL,
    [VoucherType] nvarchar(max) NULL,
    [IndexId] int NULL
);
GO

CREATE PROCEDURE [dbo].[Proc_Receipt]
    @CredList [dbo].[ReceiptCreditList] READONLY,
    @DebList [dbo].[ReceiptDebitList] READONLY,
    @ChequeNumber nvarchar(max) = NULL,
    @DDNumber nvarchar(max) = NULL,
    @Narration nvarchar(max) = NULL,
    @address nvarchar(max) = NULL,
    @areapin nvarchar(max) = NULL,
    @mobnum nvarchar(max) = NULL,
    @pannum nvarchar(max) = NULL,
    @adharnum nvarchar(max) = NULL,
    @name nvarchar(max) = NULL,
    @email nvarchar(max) = NULL,
    @modeofpayment nvarchar(max) = NULL,
    @BranchId int = NULL,
    @FinancialYear nvarchar(max) = NULL,
    @Flag bit = NULL
AS
SET NOCOUNT ON;
INSERT INTO [dbo].[ReceiptCreditDetail] ([ReceiptNumber], [ReceiptDate], [CreditToAccountId], [CreditToAccountName], [CreditAmount], [CreditAccountCurrentBalance], [RemittanceDate], [ChequeNumber], [DDNumber], [Narration], [address], [areapin], [mobnum], [pannum], [adharnum], [name], [email], [modeofpayment], [Fy])
SELECT t.[ReceiptNumber], t.[ReceiptDate], s.[SubHeadCode], s.[SubHead], t.[CreditAmount], t.[CreditAccountCurrentBalance], t.[RemittanceDate], @ChequeNumber, @DDNumber, @Narration, @address, @areapin, @mobnum, @pannum, @adharnum, @name, @email, @modeofpayment, @FinancialYear
FROM @CredList AS t
LEFT JOIN [dbo].[SubHeadMaster] AS s ON s.[ID] = TRY_CAST(t.[CreditToAccountId] AS int);
INSERT INTO [dbo].[ReceiptDebitDetail] ([ReceiptNumber], [ReceiptDate], [DebitByAccountId], [DebitByAccountName], [DebitAmount], [DebitAccountCurrentBalance], [RemittanceDate], [ChequeNumber], [DDNumber], [Narration], [address], [areapin], [mobnum], [pannum], [adharnum], [name], [email], [modeofpayment], [Fy])
SELECT t.[ReceiptNumber], t.[ReceiptDate], s.[SubHeadCode], s.[SubHead], t.[DebitAmount], t.[DebitAccountCurrentBalance], t.[RemittanceDate], @ChequeNumber, @DDNumber, @Narration, @address, @areapin, @mobnum, @pannum, @adharnum, @name, @email, @modeofpayment, @FinancialYear
FROM @DebList AS t
LEFT JOIN [dbo].[SubHeadMaster] AS s ON s.[ID] = TRY_CAST(t.[DebitToAccountId] AS int);
-- every line also goes to the ledger of all receipts and payments; PostReceiptpayu (no @modeofpayment) records its own
INSERT INTO [dbo].[tbl_AllReceiptsAndPayments] ([TransactionNumber], [VoucherType], [DebitORCredit], [AccountId], [Amount], [BranchId], [TransDate])
SELECT t.[ReceiptNumber], 'Receipt', 'Credit', s.[SubHeadCode], t.[CreditAmount], @BranchId, CONVERT(datetime, t.[ReceiptDate], 105)
FROM @CredList AS t
LEFT JOIN [dbo].[SubHeadMaster] AS s ON s.[ID] = TRY_CAST(t.[CreditToAccountId] AS int)
WHERE @modeofpayment IS NOT NULL
UNION ALL
SELECT t.[ReceiptNumber], 'Receipt', 'Debit', s.[SubHeadCode], t.[DebitAmount], @BranchId, CONVERT(datetime, t.[ReceiptDate], 105)
FROM @DebList AS t
LEFT JOIN [dbo].[SubHeadMaster] AS s ON s.[ID] = TRY_CAST(t.[DebitToAccountId] AS int)
WHERE @modeofpayment IS NOT NULL;
GO

CREATE PROCEDURE [dbo].[Proc_Payment]
    @PCredList [dbo].[PaymentCreditList] READONLY,
    @PDebList [dbo].[PaymentDebitList] READONLY,
    @ChequeNumber nvarchar(max) = NULL,
    @DDNumber nvarchar(max) = NULL,
    @Narration nvarchar(max) = NULL,
    @address nvarchar(max) = NULL,
    @areapin nvarchar(max) = NULL,
    @mobnum nvarchar(max) = NULL,
    @pannum nvarchar(max) = NULL,
    @adharnum nvarchar(max) = NULL,
    @name nvarchar(max) = NULL,
    @email nvarchar(max) = NULL,
    @deductionamount nvarchar(max) = NULL,
    @modeofpayment nvarchar(max) = NULL,
    @vouchernumber nvarchar(max) = NULL,
    @voucherdate nvarchar(max) = NULL,
    @BranchId int = NULL,
    @FinancialYear nvarchar(max) = NULL,
    @Flag bit = NULL
AS
SET NOCOUNT ON;
INSERT INTO [dbo].[PaymentCreditDetail] ([PaymentNumber], [PaymentDate], [CreditToAccountId], [CreditToAccountName], [CreditAmount], [CreditAccountCurrentBalance], [RemittanceDate], [ChequeNumber], [DDNumber], [Narration], [address], [areapin], [mobnum], [pannum], [adharnum], [name], [email], [modeofpayment], [vouchernumber], [Fy])
SELECT t.[PaymentNumber], t.[PaymentDate], s.[SubHeadCode], s.[SubHead], t.[CreditAmount], t.[CreditAccountCurrentBalance], t.[RemittanceDate], @ChequeNumber, @DDNumber, @Narration, @address, @areapin, @mobnum, @pannum, @adharnum, @name, @email, @modeofpayment, @vouchernumber, @FinancialYear
FROM @PCredList AS t
LEFT JOIN [dbo].[SubHeadMaster] AS s ON s.[ID] = TRY_CAST(t.[CreditToAccountId] AS int);
INSERT INTO [dbo].[PaymentDebitDetail] ([PaymentNumber], [PaymentDate], [DebitByAccountId], [DebitByAccountName], [DebitAmount], [DebitAccountCurrentBalance], [RemittanceDate], [ChequeNumber], [DDNumber], [Narration], [address], [areapin], [mobnum], [pannum], [adharnum], [name], [email], [modeofpayment], [deductionamount], [vouchernumber], [Fy])
SELECT t.[PaymentNumber], t.[PaymentDate], s.[SubHeadCode], s.[SubHead], t.[DebitAmount], t.[DebitAccountCurrentBalance], t.[RemittanceDate], @ChequeNumber, @DDNumber, @Narration, @address, @areapin, @mobnum, @pannum, @adharnum, @name, @email, @modeofpayment, @deductionamount, @vouchernumber, @FinancialYear
FROM @PDebList AS t
LEFT JOIN [dbo].[SubHeadMaster] AS s ON s.[ID] = TRY_CAST(t.[DebitToAccountId] AS int);
INSERT INTO [dbo].[tbl_AllReceiptsAndPayments] ([TransactionNumber], [VoucherType], [DebitORCredit], [AccountId], [Amount], [BranchId], [TransDate])
SELECT t.[PaymentNumber], 'Payment', 'Credit', s.[SubHeadCode], t.[CreditAmount], @BranchId, CONVERT(datetime, t.[PaymentDate], 105)
FROM @PCredList AS t
LEFT JOIN [dbo].[SubHeadMaster] AS s ON s.[ID] = TRY_CAST(t.[CreditToAccountId] AS int)
UNION ALL
SELECT t.[PaymentNumber], 'Payment', 'Debit', s.[SubHeadCode], t.[DebitAmount], @BranchId, CONVERT(datetime, t.[PaymentDate], 105)
FROM @PDebList AS t
LEFT JOIN [dbo].[SubHeadMaster] AS s ON s.[ID] = TRY_CAST(t.[DebitToAccountId] AS int);
GO

CREATE PROCEDURE [dbo].[Proc_JournalEntry]
    @JCredList [dbo].[JournalEntryCreditList] READONLY,
    @JDebList [dbo].[JournalEntryDebitList] READONLY,
    @Narration nvarchar(max) = NULL,
    @BranchId int = NULL,
    @FinancialYear nvarchar(max) = NULL
AS
SET NOCOUNT ON;
INSERT INTO [dbo].[JournalEntryCreditDetail] ([JournalEntryNumber], [JournalEntryDate], [CreditToAccountId], [CreditToAccountName], [CreditAmount], [CreditAccountCurrentBalance], [Narration], [VoucherType], [fy])
SELECT t.[JournalEntryNumber], t.[JournalEntryDate], s.[SubHeadCode], s.[SubHead], t.[CreditAmount], t.[CreditAccountCurrentBalance], @Narration, t.[VoucherType], @FinancialYear
FROM @JCredList AS t
LEFT JOIN [dbo].[SubHeadMaster] AS s ON s.[ID] = TRY_CAST(t.[CreditToAccountId] AS int);
INSERT INTO [dbo].[JournalEntryDebitDetail] ([JournalEntryNumber], [JournalEntryDate], [DebitByAccountId], [DebitByAccountName], [DebitAmount], [DebitAccountCurrentBalance], [Narration], [VoucherType], [fy])
SELECT t.[JournalEntryNumber], t.[JournalEntryDate], s.[SubHeadCode], s.[SubHead], t.[DebitAmount], t.[DebitAccountCurrentBalance], @Narration, t.[VoucherType], @FinancialYear
FROM @JDebList AS t
LEFT JOIN [dbo].[SubHeadMaster] AS s ON s.[ID] = TRY_CAST(t.[DebitToAccountId] AS int);
GO

CREATE PROCEDURE [dbo].[Proc_ContraEntry]
    @CCredList [dbo].[ContraEntryCreditList] READONLY,
    @CDebList [dbo].[ContraEntryDebitList] READONLY,
    @Narration nvarchar(max) = NULL,
    @BranchId int = NULL,
    @name nvarchar(max) = NULL,
    @adharnum nvarchar(max) = NULL,
    @pannum nvarchar(max) = NULL,
    @mobnum nvarchar(max) = NULL,
    @email nvarchar(max) = NULL,
    @areapin nvarchar(max) = NULL,
    @address nvarchar(max) = NULL,
    @modeofpayment nvarchar(max) = NULL,
    @payingfor nvarchar(max) = NULL
AS
SET NOCOUNT ON;
INSERT INTO [dbo].[ContraEntryCreditDetail] ([ContraEntryNumber], [ContraEntryDate], [CreditToAccountId], [CreditToAccountName], [CreditAmount], [CreditAccountCurrentBalance], [Narration], [VoucherType], [name], [adharnum], [pannum], [mobnum], [email], [areapin], [address], [modeofpayment])
SELECT t.[ContraNumber], CASE WHEN SUBSTRING(t.[ContraEntryDate], 3, 1) = '/' THEN CONVERT(datetime, t.[ContraEntryDate], 101) ELSE CONVERT(datetime, t.[ContraEntryDate], 105) END, t.[CreditToAccountId], s.[SubHead], t.[CreditAmount], t.[CreditAccountCurrentBalance], @Narration, t.[VoucherType], @name, @adharnum, @pannum, @mobnum, @email, @areapin, @address, @modeofpayment
FROM @CCredList AS t
LEFT JOIN [dbo].[SubHeadMaster] AS s ON s.[ID] = TRY_CAST(t.[CreditToAccountId] AS int);
INSERT INTO [dbo].[ContraEntryDebitDetail] ([ContraEntryNumber], [ContraEntryDate], [DebitByAccountId], [DebitByAccountName], [DebitAmount], [DebitAccountCurrentBalance], [Narration], [VoucherType], [name], [adharnum], [pannum], [mobnum], [email], [areapin], [address], [modeofpayment], [payingfor])
SELECT t.[ContraEntryNumber], CASE WHEN SUBSTRING(t.[ContraEntryDate], 3, 1) = '/' THEN CONVERT(datetime, t.[ContraEntryDate], 101) ELSE CONVERT(datetime, t.[ContraEntryDate], 105) END, t.[DebitToAccountId], s.[SubHead], t.[DebitAmount], t.[DebitAccountCurrentBalance], @Narration, t.[VoucherType], @name, @adharnum, @pannum, @mobnum, @email, @areapin, @address, @modeofpayment, @payingfor
FROM @CDebList AS t
LEFT JOIN [dbo].[SubHeadMaster] AS s ON s.[ID] = TRY_CAST(t.[DebitToAccountId] AS int);
GO

CREATE PROCEDURE [dbo].[sp_alltransactions]
    @VoucherType nvarchar(max) = NULL,
    @DebitORCredit nvarchar(max) = NULL,
    @TransactionNumber int = NULL,
    @AccountId nvarchar(max) = NULL,
    @AccountName nvarchar(max) = NULL,
    @Amount decimal(18,2) = NULL,
    @ChequeNumber nvarchar(max) = NULL,
    @DDNumber nvarchar(max) = NULL,
    @Narration nvarchar(max) = NULL,
    @BranchId int = NULL,
    @CreatedOn datetime = NULL,
    @TransDate datetime = NULL
AS
SET NOCOUNT ON;
INSERT INTO [dbo].[tbl_AllReceiptsAndPayments] ([TransactionNumber], [VoucherType], [DebitORCredit], [AccountId], [Amount], [BranchId], [TransDate])
VALUES (@TransactionNumber, @VoucherType, @DebitORCredit, @AccountId, @Amount, @BranchId, @TransDate);
GO

CREATE PROCEDURE [dbo].[R_TrialBalance]
    @FinancialYear nvarchar(max) = NULL
AS
SET NOCOUNT ON;
SELECT s.[SubHeadCode], s.[SubHead], CAST(ISNULL(SUM(v.[Debit]), 0) AS decimal(18,2)) AS [DebitAmount], CAST(ISNULL(SUM(v.[Credit]), 0) AS decimal(18,2)) AS [CreditAmount]
FROM [dbo].[SubHeadMaster] AS s
LEFT JOIN (
    SELECT r.[DebitByAccountId] AS [AccountCode], r.[DebitAmount] AS [Debit], NULL AS [Credit] FROM [dbo].[ReceiptDebitDetail] AS r WHERE r.[Fy] = @FinancialYear
    UNION ALL
    SELECT r.[CreditToAccountId], NULL, r.[CreditAmount] FROM [dbo].[ReceiptCreditDetail] AS r WHERE r.[Fy] = @FinancialYear
    UNION ALL
    SELECT p.[DebitByAccountId], p.[DebitAmount], NULL FROM [dbo].[PaymentDebitDetail] AS p WHERE p.[Fy] = @FinancialYear
    UNION ALL
    SELECT p.[CreditToAccountId], NULL, p.[CreditAmount] FROM [dbo].[PaymentCreditDetail] AS p WHERE p.[Fy] = @FinancialYear
    UNION ALL
    SELECT j.[DebitByAccountId], j.[DebitAmount], NULL FROM [dbo].[JournalEntryDebitDetail] AS j WHERE j.[fy] = @FinancialYear
    UNION ALL
    SELECT j.[CreditToAccountId], NULL, j.[CreditAmount] FROM [dbo].[JournalEntryCreditDetail] AS j WHERE j.[fy] = @FinancialYear
    UNION ALL
    SELECT h.[SubHeadCode], c.[DebitAmount], NULL FROM [dbo].[ContraEntryDebitDetail] AS c
    INNER JOIN [dbo].[SubHeadMaster] AS h ON h.[ID] = TRY_CAST(c.[DebitByAccountId] AS int)
    WHERE c.[ContraEntryDate] >= CONVERT(datetime, CONCAT(SUBSTRING(@FinancialYear, 1, 4), '-04-01'), 120) AND c.[ContraEntryDate] < CONVERT(datetime, CONCAT(SUBSTRING(@FinancialYear, 6, 4), '-04-01'), 120)
    UNION ALL
    SELECT h.[SubHeadCode], NULL, c.[CreditAmount] FROM [dbo].[ContraEntryCreditDetail] AS c
    INNER JOIN [dbo].[SubHeadMaster] AS h ON h.[ID] = TRY_CAST(c.[CreditToAccountId] AS int)
    WHERE c.[ContraEntryDate] >= CONVERT(datetime, CONCAT(SUBSTRING(@FinancialYear, 1, 4), '-04-01'), 120) AND c.[ContraEntryDate] < CONVERT(datetime, CONCAT(SUBSTRING(@FinancialYear, 6, 4), '-04-01'), 120)
) AS v ON v.[AccountCode] = s.[SubHeadCode]
GROUP BY s.[ID], s.[SubHeadCode], s.[SubHead]
ORDER BY s.[SubHeadCode];
GO

INSERT INTO [dbo].[FinancialYearMaster] ([FinancialYear]) VALUES
    (N'2020-2021'), (N'2021-2022'), (N'2022-2023'), (N'2023-2024'), (N'2024-2025'), (N'2025-2026'), (N'2026-2027');

INSERT INTO [dbo].[MajorGroupMaster] ([MajorGroupCode], [MajorGroup]) VALUES
    (N'1001', N'Cash and Bank Balances'),
    (N'1101', N'Capital Fund'),
    (N'1102', N'Fixed Assets - Tangible'),
    (N'1112', N'Fixed Assets - Intangible'),
    (N'1121', N'Current Liabilities'),
    (N'1132', N'Current Assets'),
    (N'1201', N'Reserves and Surplus'),
    (N'1202', N'Investments'),
    (N'1301', N'Room Deposits'),
    (N'1302', N'Loans and Advances'),
    (N'1401', N'Provisions'),
    (N'1402', N'Deposits and Advances'),
    (N'2001', N'Income'),
    (N'2002', N'Expenditure');

INSERT INTO [dbo].[MinorGroupMaster] ([MinorGroupCode], [MinorGroup], [ParentId], [FinancialYear], [OpeningBalance], [CreditBalance], [DebitBalance], [Flag]) VALUES
    (N'1001-A', N'Cash and Bank', N'1001', N'2021-2022', 0, 0, 0, 0),
    (N'1102-1', N'Land and Buildings', N'1102', N'2021-2022', 100000, 0, 120000, 0),
    (N'1102-2', N'Furniture and Fixtures', N'1102', N'2021-2022', 0, 0, 0, 0),
    (N'1102-3', N'Vehicles', N'1102', N'2021-2022', 0, 0, 0, 0),
    (N'1112-1', N'Computer Software', N'1112', N'2021-2022', 0, 0, 0, 0),
    (N'1121-2-01', N'Sundry Creditors', N'1121', N'2021-2022', 0, 0, 0, 1),
    (N'1132-2', N'Cash and Bank Accounts', N'1132', N'2021-2022', 0, 0, 0, 1),
    (N'1132-2-1', N'Cash in Hand', N'1132', N'2021-2022', 0, 0, 0, 1),
    (N'1132-2-2', N'Federal Bank', N'1132', N'2021-2022', 0, 25000, 0, 1),
    (N'1132-2-3', N'ICICI Bank', N'1132', N'2021-2022', 0, 0, 0, 1),
    (N'1301-B', N'Rooms', N'1301', N'2021-2022', 0, 0, 0, 0),
    (N'2001-1-01', N'Donations', N'2001', N'2021-2022', 0, 0, 0, 1),
    (N'2002-1-01', N'Salaries', N'2002', N'2021-2022', 0, 0, 0, 1);

INSERT INTO [dbo].[SubHeadMaster] ([SubHeadCode], [SubHead], [MinorHeadCode], [MajorHeadCode], [CrOpeningBalance], [DrOpeningBalance], [CreditBalance], [DebitBalance], [Flag]) VALUES
    (N'1001-A-001', N'Cash', N'1001-A', N'1001', 0, 0, 0, 0, 0),
    (N'1001-A-002', N'Federal Bank', N'1001-A', N'1001', 0, 0, 0, 0, 0),
    (N'1001-A-003', N'ICICI Bank', N'1001-A', N'1001', 0, 0, 0, 0, 0),
    (N'1001-A-004', N'IndusInd Bank', N'1001-A', N'1001', 0, 0, 0, 0, 0),
    (N'1301-B-001', N'Room 101', N'1301-B', N'1301', 0, 0, 0, 0, 0),
    (N'1301-B-002', N'Room 102', N'1301-B', N'1301', 0, 0, 0, 0, 0),
    (N'1121-2-01-001', N'Sundry Creditor', N'1121-2-01', N'1121', 0, 0, 0, 0, 0),
    (N'2001-1-01-001', N'General Donations', N'2001-1-01', N'2001', 0, 0, 0, 0, 1),
    (N'2002-1-01-001', N'Staff Salary', N'2002-1-01', N'2002', 0, 0, 0, 0, 1),
    (N'1132-2-2', N'Federal Bank', N'1132-2', N'1132', 0, 0, 0, 0, 0),
    (N'1132-2-3', N'ICICI Bank', N'1132-2', N'1132', 0, 0, 0, 0, 0);

INSERT INTO [dbo].[tbl_OBCB] ([AccountID], [AccountName], [FinancialYear], [OpeningBalance], [ClosingBalance], [Status]) VALUES
    (N'1132-2-1', N'Cash in Hand', N'2021-2022', 0, 0, 1),
    (N'1132-2-2', N'Federal Bank', N'2021-2022', 0, 0, 1),
    (N'1132-2-3', N'ICICI Bank', N'2021-2022', 0, 0, 1);

INSERT INTO [dbo].[RoleMaster] ([RoleName]) VALUES (N'Admin');

INSERT INTO [dbo].[SubjectMaster] ([Subject]) VALUES
    (N'English'), (N'Mathematics'), (N'Science'), (N'Social Studies'), (N'Hindi'), (N'Computer Science'), (N'Art');
GO
