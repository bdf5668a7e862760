// Stand-in for the backend services astroke_back-sqlite and data-storage-sqlite: serves every path of
// the client's ServiceConfigurations, for the app names astroke and ixmezo, on one host and port.
//
// Start (point Settings.ServerAddress / ServerPort at it):
//   dotnet run --project stubs/Backend -- --urls http://127.0.0.1:8080 --data <folder> --users <file or list>
//
//   --urls   where to listen; default http://127.0.0.1:8080
//   --data   folder for uploaded packages, reports and pushed reports (pacs/);
//            default <temp>/rentenia-backend
//   --users  a users file, or "user:password" pairs separated by commas; default users.txt beside
//            the program (admin:admin). Users file: one "user:password" a line; empty lines and
//            lines starting with # are skipped. Jobs, the quota and a changed password stay in memory.
//   --quota  jobs the dongle allows at first, one used per job done (default 100)
//   --delay  seconds from upload (or series start) to done (default 3)
//
// Optional files in the data folder: notice.txt (its text is the notice; its time stamp gives id and
// create_at) and dicom.json ({"host": "...", "port": 104, "aet": "..."}) for /dicom/node.
// A package is a zip. additional_info.json at its root gives the patient from its ScanInfo object
// (PatientName, PatientID, PatientSex, PatientAge like "060Y", StudyDate yyyyMMdd); without it the
// zip name is the patient name. series.json at its root, [{"name": ..., "series":
// [{"series_description": ..., "uid": ...}]}], names the series; when more than one named uid is
// also a top-level folder of the package, the job waits for a series choice.
// Job status: 1 running, 4 done, 5 canceled, 6 waiting for series selection. A done job's result is
// its package itself. errno: 1 bad request, 2 not found, 3 wrong state, 4 wrong password, 5 no quota
// left, 6 report title exists, 7 canceled, 10021 locked for 60 s after 5 wrong passwords.
await Backend.BackendApp.Build(args).RunAsync();
