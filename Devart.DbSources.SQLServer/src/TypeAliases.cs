// Names the code uses for types declared under other names.
global using LoadTask = global::AsyncTask;
