/*
 * A stand-in for the Windows API entries that LangCountry imports from kernel32.dll and
 * advapi32.dll, for running the library on Mono where Windows is not the host. The
 * library's WarrantyObjectChecker.dll.config maps both DLLs to this shared library.
 *
 * Geo: the user's nation is the territory of the locale in LC_ALL, else LANG.
 * Tokens: a token stands for the user who runs this process, whose SID is S-1-22-1-<uid>.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define GEOCLASS_NATION 16
#define GEOID_NOT_AVAILABLE -1
#define GEO_RFC1766 6
#define TOKEN_USER_CLASS 1
#define TOKEN_MAGIC 0x4b4f5454u

struct nation { const char *territory; int geoid; const char *rfc1766; };

static const struct nation nations[] = {
	{ "AU", 12, "en-AU" }, { "BR", 32, "pt-BR" }, { "CA", 39, "en-CA" }, { "CN", 45, "zh-CN" },
	{ "DE", 94, "de-DE" }, { "ES", 217, "es-ES" }, { "FR", 84, "fr-FR" }, { "GB", 242, "en-GB" },
	{ "IN", 113, "en-IN" }, { "IT", 118, "it-IT" }, { "JP", 122, "ja-JP" }, { "MX", 166, "es-MX" },
	{ "NL", 176, "nl-NL" }, { "US", 244, "en-US" },
};

#define NATION_COUNT (sizeof nations / sizeof nations[0])

int GetUserGeoID(int geoclass)
{
	const char *locale = getenv("LC_ALL");
	if (locale == NULL || *locale == '\0')
		locale = getenv("LANG");
	const char *territory = locale ? strchr(locale, '_') : NULL;
	if (geoclass != GEOCLASS_NATION || territory == NULL)
		return GEOID_NOT_AVAILABLE;
	territory++;
	size_t length = strcspn(territory, ".@");
	for (size_t i = 0; i < NATION_COUNT; i++)
		if (strlen(nations[i].territory) == length && strncmp(nations[i].territory, territory, length) == 0)
			return nations[i].geoid;
	return GEOID_NOT_AVAILABLE;
}

/* Writes the nation's RFC 1766 tag and returns its length with the terminator; 0 on failure. */
int GetGeoInfoA(int geoid, int geotype, char *data, int size, int langid)
{
	(void)langid;
	for (size_t i = 0; i < NATION_COUNT; i++) {
		if (nations[i].geoid != geoid || geotype != GEO_RFC1766)
			continue;
		int needed = (int)strlen(nations[i].rfc1766) + 1;
		if (data == NULL || size < needed)
			return 0;
		memcpy(data, nations[i].rfc1766, needed);
		return needed;
	}
	return 0;
}

struct token { uint32_t magic; uid_t uid; };

struct sid { uint8_t revision; uint8_t count; uint8_t authority[6]; uint32_t subauthority[2]; };

struct token_user { void *sid; uint32_t attributes; };

static struct token *token_of(void *handle)
{
	struct token *token = handle;
	return token != NULL && token->magic == TOKEN_MAGIC ? token : NULL;
}

static int new_token(uid_t uid, void **handle)
{
	struct token *token = malloc(sizeof *token);
	if (token == NULL || handle == NULL) {
		free(token);
		return 0;
	}
	token->magic = TOKEN_MAGIC;
	token->uid = uid;
	*handle = token;
	return 1;
}

int CloseHandle(void *handle)
{
	struct token *token = token_of(handle);
	if (token == NULL)
		return 0;
	token->magic = 0;
	free(token);
	return 1;
}

int OpenProcessToken(void *process, uint32_t access, void **handle)
{
	(void)process;
	(void)access;
	return new_token(getuid(), handle);
}

int DuplicateTokenEx(void *existing, uint32_t access, void *attributes, int level, int type, void **handle)
{
	(void)access;
	(void)attributes;
	(void)level;
	(void)type;
	struct token *token = token_of(existing);
	return token != NULL && new_token(token->uid, handle);
}

/* Writes a TOKEN_USER followed by its SID; fails when the buffer is too small. */
int GetTokenInformation(void *handle, int infoclass, void *buffer, int length, int *needed)
{
	struct token *token = token_of(handle);
	int size = (int)(sizeof(struct token_user) + sizeof(struct sid));
	if (token == NULL || infoclass != TOKEN_USER_CLASS)
		return 0;
	if (needed != NULL)
		*needed = size;
	if (buffer == NULL || length < size)
		return 0;
	struct token_user *user = buffer;
	struct sid *sid = (struct sid *)(user + 1);
	memset(buffer, 0, size);
	sid->revision = 1;
	sid->count = 2;
	sid->authority[5] = 22;
	sid->subauthority[0] = 1;
	sid->subauthority[1] = (uint32_t)token->uid;
	user->sid = sid;
	return 1;
}

/* Formats any SID as "S-1-…" text in malloc'd memory, which the caller's marshaller frees. */
int ConvertSidToStringSid(void *sid_pointer, char **text)
{
	const uint8_t *sid = sid_pointer;
	if (sid == NULL || text == NULL)
		return 0;
	uint64_t authority = 0;
	for (int i = 2; i < 8; i++)
		authority = authority << 8 | sid[i];
	char *out = malloc(32 + 11 * (size_t)sid[1]);
	if (out == NULL)
		return 0;
	int used = sprintf(out, "S-%u-%llu", sid[0], (unsigned long long)authority);
	for (int i = 0; i < sid[1]; i++) {
		uint32_t subauthority;
		memcpy(&subauthority, sid + 8 + 4 * i, sizeof subauthority);
		used += sprintf(out + used, "-%u", subauthority);
	}
	*text = out;
	return 1;
}
