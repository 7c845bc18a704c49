/*
 * Stand-in for the Microsoft Access ODBC driver ("Microsoft Access Driver (*.mdb)" and
 * "Microsoft Access Driver (*.mdb, *.accdb)"), which this machine lacks. It is a plain ODBC driver
 * for unixODBC that hands all work on to Debian's SQLite ODBC driver (libsqlite3odbc, package
 * libsqliteodbc): this library links that driver, so every ODBC function the driver manager looks
 * up here is SQLite's own, except SQLDriverConnect. That one takes the database file from the
 * Access keyword Dbq= (which the SQLite driver does not know) and passes it on as Database=; the
 * file is opened only if it exists, as the Access driver does. The setup database behind it is
 * an SQLite file with the tables and saved queries (views) of the Access database.
 */
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <sql.h>
#include <sqlext.h>

typedef SQLRETURN (SQL_API *DriverConnectFn)(SQLHDBC, SQLHWND, SQLCHAR *, SQLSMALLINT, SQLCHAR *,
                                             SQLSMALLINT, SQLSMALLINT *, SQLUSMALLINT);

SQLRETURN SQL_API SQLDriverConnect(SQLHDBC hdbc, SQLHWND hwnd, SQLCHAR *connIn, SQLSMALLINT connInLength,
                                   SQLCHAR *connOut, SQLSMALLINT connOutMax, SQLSMALLINT *connOutLength,
                                   SQLUSMALLINT completion)
{
    static DriverConnectFn sqliteDriverConnect;
    char in[4096], out[4096 + 64], *key, *value, *end;
    size_t length;

    if (sqliteDriverConnect == NULL)
    {
        sqliteDriverConnect = (DriverConnectFn)dlsym(RTLD_NEXT, "SQLDriverConnect");
        if (sqliteDriverConnect == NULL)
        {
            return SQL_ERROR;
        }
    }

    length = connIn == NULL ? 0 : connInLength == SQL_NTS ? strlen((char *)connIn) : (size_t)connInLength;
    if (length >= sizeof(in))
    {
        return SQL_ERROR;
    }
    memcpy(in, connIn, length);
    in[length] = '\0';

    /* Database=<the Dbq value>;NoCreat=1; goes in front; the SQLite driver ignores the Access keywords. */
    out[0] = '\0';
    for (key = in; key != NULL && *key != '\0'; key = end == NULL ? NULL : end + 1)
    {
        end = strchr(key, ';');
        while (*key == ' ')
        {
            key++;
        }
        value = strchr(key, '=');
        if (value != NULL && (end == NULL || value < end) && value - key == 3 && strncasecmp(key, "Dbq", 3) == 0)
        {
            snprintf(out, sizeof(out), "Database=%.*s;NoCreat=1;",
                     (int)((end == NULL ? in + length : end) - value - 1), value + 1);
        }
    }
    strncat(out, in, sizeof(out) - strlen(out) - 1);

    return sqliteDriverConnect(hdbc, hwnd, (SQLCHAR *)out, SQL_NTS, connOut, connOutMax, connOutLength,
                               completion);
}
