// A stand-in for the OUYA controller SDK (filled by the issue "003_Cobitto compiles").
