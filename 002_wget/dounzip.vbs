' dounzip.vbs <folder> : unpacks <folder>.zip into <folder>, creating the folder when it is missing.
' wget.exe runs it with cscript.exe from the working folder after it has downloaded a .zip.
Option Explicit
Dim folder, fso, shell, items
folder = WScript.Arguments(0)

Set fso = CreateObject("Scripting.FileSystemObject")
If Not fso.FolderExists(folder) Then fso.CreateFolder folder

Set shell = CreateObject("Shell.Application")
Set items = shell.NameSpace(folder & ".zip").Items
' 4: no progress dialog, 16: yes to all
shell.NameSpace(folder).CopyHere items, 4 + 16

' CopyHere returns before the copy ends: wait until every item stands in the folder
Do While shell.NameSpace(folder).Items.Count < items.Count
    WScript.Sleep 200
Loop
