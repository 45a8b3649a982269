/* Stand-in for Midlib.dll, the native library that reads the PC's hardware IDs. Each value is read
 * from this machine, and a function returns 0 where the machine gives nothing:
 *   PSN             DMI product_serial, else /etc/machine-id
 *   UUID            DMI product_uuid, else /etc/machine-id written as a UUID
 *   MID             /etc/machine-id (whatever type is asked for)
 *   HWID            the MAC address of the first network interface that is not loopback
 *   PC name         the host name
 *   product version DMI product_version
 *   PN list         DMI product_sku and product_name, ';'-separated
 * The library is loaded both as Midlib.dll and as midlib.dll (a dllmap in Communication.dll.config). */
#include <dirent.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define PARAM_SIZE 256

typedef struct {
    char StringParam[PARAM_SIZE];
} STRINGPARAM;

/* first line of a file, without its line end; 0 when the file is missing or empty */
static int read_line(const char *path, char *out, size_t size)
{
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    if (!fgets(out, size, f))
        out[0] = '\0';
    fclose(f);
    out[strcspn(out, "\r\n")] = '\0';
    return out[0] != '\0';
}

static int dmi(const char *name, STRINGPARAM *p)
{
    char path[128];
    snprintf(path, sizeof path, "/sys/class/dmi/id/%s", name);
    return read_line(path, p->StringParam, PARAM_SIZE);
}

static int machine_id(STRINGPARAM *p)
{
    return read_line("/etc/machine-id", p->StringParam, PARAM_SIZE);
}

int MID_GetPSN(STRINGPARAM *p)
{
    return dmi("product_serial", p) || machine_id(p);
}

int MID_GetUUID(STRINGPARAM *p)
{
    char id[PARAM_SIZE];
    if (dmi("product_uuid", p))
        return 1;
    if (!read_line("/etc/machine-id", id, sizeof id) || strlen(id) != 32)
        return 0;
    snprintf(p->StringParam, PARAM_SIZE, "%.8s-%.4s-%.4s-%.4s-%.12s", id, id + 8, id + 12, id + 16, id + 20);
    return 1;
}

int MID_GetMID(STRINGPARAM *type, STRINGPARAM *p)
{
    return machine_id(p);
}

int MID_HWID(int *type, STRINGPARAM *p)
{
    DIR *dir = opendir("/sys/class/net");
    struct dirent *entry;
    char path[512];
    int found = 0;
    if (!dir)
        return 0;
    while (!found && (entry = readdir(dir)) != NULL) {
        if (entry->d_name[0] == '.' || strcmp(entry->d_name, "lo") == 0)
            continue;
        snprintf(path, sizeof path, "/sys/class/net/%s/address", entry->d_name);
        found = read_line(path, p->StringParam, PARAM_SIZE);
    }
    closedir(dir);
    return found;
}

int MID_GetPCName(STRINGPARAM *p)
{
    if (gethostname(p->StringParam, PARAM_SIZE) != 0)
        return 0;
    p->StringParam[PARAM_SIZE - 1] = '\0';
    return p->StringParam[0] != '\0';
}

int MID_GetProductVersion(STRINGPARAM *p)
{
    return dmi("product_version", p);
}

int MID_GetPNList(STRINGPARAM *p)
{
    STRINGPARAM sku, name;
    int has_sku = dmi("product_sku", &sku), has_name = dmi("product_name", &name);
    if (!has_sku && !has_name)
        return 0;
    snprintf(p->StringParam, PARAM_SIZE, "%s%s%s", has_sku ? sku.StringParam : "",
             has_sku && has_name ? ";" : "", has_name ? name.StringParam : "");
    return 1;
}
