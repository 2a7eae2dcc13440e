/* Stand-in for the iOS native side (__Internal): a small stack of last errors. */
#include <stdlib.h>
#include <string.h>

#define MAX_ERRORS 16

static struct { int code; char *message; } errors[MAX_ERRORS];
static int count;

int _GetLastErrorCode(void)
{
    return count ? errors[count - 1].code : 0;
}

/* Returns a malloc'd copy for the caller to free, or NULL when there is no error. */
char *_GetLastErrorMessage(void)
{
    if (!count || !errors[count - 1].message) return NULL;
    return strdup(errors[count - 1].message);
}

void _PopLastError(void)
{
    if (!count) return;
    count--;
    free(errors[count].message);
    errors[count].message = NULL;
}

/* Records an error on top of the stack; when full, the oldest one is dropped. */
void _PushLastError(int code, const char *message)
{
    if (count == MAX_ERRORS) {
        free(errors[0].message);
        memmove(errors, errors + 1, (MAX_ERRORS - 1) * sizeof errors[0]);
        count--;
    }
    errors[count].code = code;
    errors[count].message = message ? strdup(message) : NULL;
    count++;
}
