/* Stand-in for HttpHelper_un.dll: Unzip(sourceFile, desFile) unpacks the update package
 * sourceFile into the folder desFile (ZipHelper.UpFileApi) by running Debian's unzip.
 * Returns 0 on success, non-zero when the package is missing or unreadable. */
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

static char *unix_path(const char *p)
{
    char *s = strdup(p);
    for (char *c = s; *c; c++) if (*c == '\\') *c = '/';
    return s;
}

int Unzip(const char *sourceFile, const char *desFile)
{
    char *src = unix_path(sourceFile), *dst = unix_path(desFile);
    int status = -1;
    pid_t pid = fork();
    if (pid == 0) {
        execlp("unzip", "unzip", "-qo", src, "-d", dst, (char *)NULL);
        _exit(127);
    }
    if (pid > 0 && waitpid(pid, &status, 0) == pid && WIFEXITED(status)) status = WEXITSTATUS(status);
    else status = -1;
    free(src);
    free(dst);
    return status;
}
