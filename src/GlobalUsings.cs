// Lets files importing QuaneRen.MP2003.Globals write UserPermission.Permission.X (gaps.md A.5).
global using UserPermission = QuaneRen.MP2003.Globals.UserPermission;
