-- Schema of the server stand-in (stubs/Server). It stands in for the database behind the app
-- maker's ASMX web service (italkservice.asmx): the tables and columns that the app's own SQL
-- (AppServiceGet_A / AppServiceSet / AppServiceDelete) and its service calls name.
-- Dates are UTC text 'yyyy-MM-dd HH:mm:ss.fff'. Applied at every start; existing data is kept.

create table if not exists Users (
  User_Id text primary key, User0 text not null default '', Password text default '',
  First_Name text default '', Last_Name text default '', Phone text default '', Email text default '',
  Notch_F text default '', Limit_Distance text default '', Limit_Frequency text default '',
  Limit_Keyword text default '', Limit_Distance_Location text default '', Email_Flag_Ask text default '',
  Company text default '', School text default '', City text default '', State text default '',
  Country text default '', Bio text default '', Settings_Image_0 text default '',
  Settings_Image_1 text default '', Hide_F text default '', Header_Style text default '',
  Footer_Style text default '', Footer_Hide text default '',
  Count_Heart_Receive integer default 0, Count_Heart_Buy integer default 0,
  Count_Heart_Sell integer default 0, Count_Heart_Net integer default 0,
  Count_Heart_Send integer default 0, Sell_F text default '', Paypal text default '',
  Count_Question integer default 0,
  Block_List text default '', Place_List text default '', Contact_List text default '', -- URL-encoded XML
  Latitude real, Longitude real, Location_Date text, FcmToken text default '',
  Range integer, -- range index (0..7) of the user's last public message
  Create_Date text);

-- A Local chat (a public, private or place message and its replies).
create table if not exists Chat (
  Chat_Id text primary key, User_Id text, User_Name text, User_Photo text,
  Create_Date text, Update_Date text, -- Update_Date: date of the last message
  Comment text, Note0 text, -- Comment: first message; Note0: title ("Public message to ...")
  Image_File text default '', -- images of its messages, comma separated
  Latitude real, Longitude real, Range integer,
  Location_ContactF text, -- l everyone in range, c one contact, p a place
  Contact_User_Id text default '', Comment_Count integer default 0, Flag text default '');

-- A participant of a chat or QA conversation (Chat_Id = Conversation_Id for QA).
create table if not exists Chat_User (
  Chat_Id text, User_Id text, Create_Date text,
  Get_Date text, -- date of the last message the user has read
  CommentF text default '', -- c: the user wrote in it
  LeaveF text default '', -- l: the user left it (no more pushes until reopened)
  primary key (Chat_Id, User_Id));

-- Every message of a chat or QA conversation, in order of Create_Date.
create table if not exists Chat_Message (
  Id integer primary key autoincrement, Message_Id text, Chat_Id text,
  User_Id text, User_Name text, User_Photo text, Create_Date text,
  Latitude real, Longitude real, Note text default '', Image_File text default '',
  Comment text default '', Link text default '',
  Heart_Count integer default 0, View_Count integer default 0,
  Flag text default '', -- d deleted
  AppF text default 'l'); -- route: q asked through AppServiceCustomerEnter*, l through AppServiceLocalEnter*
create index if not exists Chat_Message_Chat on Chat_Message (Chat_Id);

-- QA questions. Open ones are in Conversations; when the asker's session ends or times out the
-- row moves to Archive_Conversations (same columns). Experts answer either.
create table if not exists Conversations (
  Conversation_Id text primary key, Customer_Id text, Customer_Name text,
  Create_Date text, Comment_Date text, -- Comment_Date: date of the last message
  Conversation_Text text, Image_File text default '',
  Comment_Count1 integer default 1, -- 1 + answers by others: > 1 means answered
  Flag text default '', Flag_Comment text default '', BlockF text default '', Rating integer);
create table if not exists Archive_Conversations (
  Conversation_Id text primary key, Customer_Id text, Customer_Name text,
  Create_Date text, Comment_Date text, Conversation_Text text, Image_File text default '',
  Comment_Count1 integer default 1, Flag text default '', Flag_Comment text default '',
  BlockF text default '', Rating integer);

-- A user's events list (Profile_Id = whose list): h hearts bought, l heart received, m new message.
create table if not exists Event (
  Id integer primary key autoincrement, Profile_Id text, Chat_Id text, User_Id text,
  User_Name text, User_Photo text, Message_Id text, Create_Date text, Comment text,
  EventF text, AppF text);
create index if not exists Event_Profile on Event (Profile_Id);

-- The About page's counter: answered questions and their rate per second.
create table if not exists Status (Cnt_Total integer, Cnt_Rate real);
insert into Status (Cnt_Total, Cnt_Rate) select 0, 0 where not exists (select 1 from Status);

-- AppServiceLocalLikeSet.
create table if not exists Likes (
  Message_Id text, User_Id text, Chat_Id text, Profile_Id text, Column0 text, LikeF text,
  Create_Date text, primary key (Message_Id, User_Id));

-- Push notifications waiting for GET /push/{token}: one JSON object each.
create table if not exists Push (Id integer primary key autoincrement, FcmToken text, Data text);
