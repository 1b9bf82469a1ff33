/*
 * Stand-in for NovaImport.dll, the driver of the Novatel UMTS PC-card modem, which this machine
 * does not have. It plays the modem: its state comes from a plain text file named by the
 * environment variable NOVAIMPORT_MODEM (stubs/modem.txt when that is not set), one item a line,
 * and it answers the AT commands that NovaTel.cs sends as a modem in verbose mode with echo off
 * would. Changes stay in memory until DeInitializeModem.
 */
#include <ctype.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAX_OPERATORS 16
#define MAX_ENTRIES 250
#define MAX_MESSAGES 64

enum { SIM_READY, SIM_ABSENT, SIM_PIN, SIM_PUK };

typedef struct { int stat; char numeric[8]; char name[64]; } Operator;
typedef struct { char number[48]; char name[64]; } Entry;
typedef struct { int stat; char *pdu; } Message;

static struct {
	int loaded;
	char manufacturer[64], model[64], revision[64], imei[32];
	char pin[16], puk[16];
	int lock, absent, unlocked, wrong_pins;
	char smsc[48];
	int rssi, rat, rat_mode, rat_domain, cops_mode;
	Operator operators[MAX_OPERATORS];
	int operator_count, current;
	Entry entries[MAX_ENTRIES + 1];	/* by index; an empty number is a free place */
	char memory[8];
	Message messages[MAX_MESSAGES + 1];	/* by index; no PDU is a free place */
	int message_reference, awaiting_pdu;
	char apn[64];
} m;

static pthread_mutex_t port = PTHREAD_MUTEX_INITIALIZER;

/* The reply being written */
static char *reply;
static size_t reply_length;

static void append(const char *format, va_list args)
{
	char text[1024];
	vsnprintf(text, sizeof text, format, args);
	reply = realloc(reply, reply_length + strlen(text) + 1);
	strcpy(reply + reply_length, text);
	reply_length += strlen(text);
}

static void add(const char *format, ...)
{
	va_list args;
	va_start(args, format);
	append(format, args);
	va_end(args);
}

/* An information line; a reply's lines follow one opening CRLF, each ended by its own */
static void info(const char *format, ...)
{
	va_list args;
	if (reply_length == 0)
		add("\r\n");
	va_start(args, format);
	append(format, args);
	va_end(args);
	add("\r\n");
}

static void ok(void) { add("\r\nOK\r\n"); }
static void error(void) { add("\r\nERROR\r\n"); }
static void cme(int code) { add("\r\n+CME ERROR: %d\r\n", code); }
static void cms(int code) { add("\r\n+CMS ERROR: %d\r\n", code); }

static void copy(char *target, size_t size, const char *text)
{
	snprintf(target, size, "%s", text);
}

/* The n-th (from 1) quoted value of a command, empty when there is none */
static void quoted(const char *command, int n, char *value, size_t size)
{
	const char *start = command;
	value[0] = '\0';
	while (n-- > 0) {
		start = strchr(start, '"');
		if (start == NULL)
			return;
		const char *end = strchr(start + 1, '"');
		if (end == NULL)
			return;
		if (n == 0)
			snprintf(value, size, "%.*s", (int)(end - start - 1), start + 1);
		start = end + 1;
	}
}

static int sim_state(void)
{
	if (m.absent)
		return SIM_ABSENT;
	if (m.wrong_pins >= 3)
		return SIM_PUK;
	if (m.lock && !m.unlocked)
		return SIM_PIN;
	return SIM_READY;
}

static int store_message(int stat, const char *pdu)
{
	for (int i = 1; i <= MAX_MESSAGES; i++)
		if (m.messages[i].pdu == NULL) {
			m.messages[i].stat = stat;
			m.messages[i].pdu = strdup(pdu);
			return i;
		}
	return 0;
}

static void delete_message(int index)
{
	free(m.messages[index].pdu);
	m.messages[index].pdu = NULL;
}

static int load(const char *path)
{
	FILE *file = fopen(path, "r");
	char line[1024], key[32];
	int number, offset;
	if (file == NULL)
		return 0;
	memset(&m, 0, sizeof m);
	m.current = -1;
	copy(m.memory, sizeof m.memory, "SM");
	while (fgets(line, sizeof line, file)) {
		line[strcspn(line, "\r\n")] = '\0';
		if (sscanf(line, "%31s %n", key, &offset) != 1)
			continue;
		char *value = line + offset;
		if (!strcmp(key, "manufacturer")) copy(m.manufacturer, sizeof m.manufacturer, value);
		else if (!strcmp(key, "model")) copy(m.model, sizeof m.model, value);
		else if (!strcmp(key, "revision")) copy(m.revision, sizeof m.revision, value);
		else if (!strcmp(key, "imei")) copy(m.imei, sizeof m.imei, value);
		else if (!strcmp(key, "pin")) copy(m.pin, sizeof m.pin, value);
		else if (!strcmp(key, "puk")) copy(m.puk, sizeof m.puk, value);
		else if (!strcmp(key, "lock")) m.lock = !strcmp(value, "on");
		else if (!strcmp(key, "sim")) m.absent = !strcmp(value, "absent");
		else if (!strcmp(key, "smsc")) copy(m.smsc, sizeof m.smsc, value);
		else if (!strcmp(key, "rssi")) m.rssi = atoi(value);
		else if (!strcmp(key, "rat")) m.rat = atoi(value);
		else if (!strcmp(key, "operator") && m.operator_count < MAX_OPERATORS) {
			Operator *op = &m.operators[m.operator_count];
			if (sscanf(value, "%d %7s %n", &op->stat, op->numeric, &offset) == 2) {
				copy(op->name, sizeof op->name, value + offset);
				if (op->stat == 2)
					m.current = m.operator_count;
				m.operator_count++;
			}
		} else if (!strcmp(key, "entry")) {
			char phone[48];
			if (sscanf(value, "%d %47s %n", &number, phone, &offset) == 2 && number >= 1 && number <= MAX_ENTRIES) {
				copy(m.entries[number].number, sizeof m.entries[number].number, phone);
				copy(m.entries[number].name, sizeof m.entries[number].name, value + offset);
			}
		} else if (!strcmp(key, "sms")) {
			char pdu[512];
			if (sscanf(value, "%d %511s", &number, pdu) == 2)
				store_message(number, pdu);
		}
	}
	fclose(file);
	m.loaded = 1;
	return 1;
}

int InitializeModem(void)
{
	const char *path = getenv("NOVAIMPORT_MODEM");
	int result = 1;
	pthread_mutex_lock(&port);
	/* A modem that is already up keeps its state */
	if (!m.loaded)
		result = load(path != NULL ? path : "stubs/modem.txt");
	pthread_mutex_unlock(&port);
	return result;
}

int HandlePorts(void)
{
	return 0;
}

int DeInitializeModem(void)
{
	pthread_mutex_lock(&port);
	for (int i = 1; i <= MAX_MESSAGES; i++)
		free(m.messages[i].pdu);
	memset(&m, 0, sizeof m);
	pthread_mutex_unlock(&port);
	return 1;
}

int GetRssi(void)
{
	pthread_mutex_lock(&port);
	int rssi = m.current >= 0 ? m.rssi : 0;
	pthread_mutex_unlock(&port);
	return rssi;
}

static void sim_commands(const char *command, const char *upper)
{
	char first[64], second[64], third[64];
	quoted(command, 1, first, sizeof first);
	quoted(command, 2, second, sizeof second);
	quoted(command, 3, third, sizeof third);

	if (!strcmp(upper, "AT+CPIN?")) {
		switch (sim_state()) {
		case SIM_ABSENT: cme(10); return;
		case SIM_PIN: info("+CPIN: SIM PIN"); break;
		case SIM_PUK: info("+CPIN: SIM PUK"); break;
		default: info("+CPIN: READY"); break;
		}
		ok();
	} else if (!strncmp(upper, "AT+CPIN=", 8)) {
		if (sim_state() == SIM_ABSENT)
			cme(10);
		else if (sim_state() == SIM_PUK) {
			if (strcmp(first, m.puk))
				cme(16);
			else {
				if (second[0])
					copy(m.pin, sizeof m.pin, second);
				m.wrong_pins = 0;
				m.unlocked = 1;
				ok();
			}
		} else if (strcmp(first, m.pin)) {
			if (sim_state() == SIM_PIN)
				m.wrong_pins++;
			cme(16);
		} else {
			m.unlocked = 1;
			m.wrong_pins = 0;
			ok();
		}
	} else if (!strncmp(upper, "AT+CLCK=\"SC\",", 13)) {
		if (strcmp(second, m.pin))
			cme(16);
		else {
			m.lock = upper[13] == '1';
			m.unlocked = 1;
			ok();
		}
	} else if (!strncmp(upper, "AT+CPWD=\"SC\",", 13)) {
		if (strcmp(second, m.pin))
			cme(16);
		else {
			copy(m.pin, sizeof m.pin, third);
			ok();
		}
	} else
		error();
}

static void list_message(const char *prefix, int index, int show_index)
{
	Message *message = &m.messages[index];
	/* The length in octets leaves out the service centre address */
	int smsc_octets = 0;
	sscanf(message->pdu, "%2x", &smsc_octets);
	int octets = (int)strlen(message->pdu) / 2 - smsc_octets - 1;
	if (show_index)
		info("%s: %d,%d,,%d", prefix, index, message->stat, octets);
	else
		info("%s: %d,,%d", prefix, message->stat, octets);
	info("%s", message->pdu);
	if (message->stat == 0)
		message->stat = 1;
}

static void sms_commands(const char *command, const char *upper)
{
	static const int listed[] = { 0, 0, 1, 2, 3 };	/* +CMGL and +CMGD flag digit to stat */
	char value[64];
	int index, flag;

	if (!strncmp(upper, "AT+CPMS=", 8) || !strncmp(upper, "AT+CMGF=", 8) || !strncmp(upper, "AT+CSMP=", 8))
		ok();
	else if (!strcmp(upper, "AT+CSCA?")) {
		info("+CSCA: \"%s\",145", m.smsc);
		ok();
	} else if (!strncmp(upper, "AT+CSCA=", 8)) {
		quoted(command, 1, value, sizeof value);
		copy(m.smsc, sizeof m.smsc, value);
		ok();
	} else if (sscanf(upper, "AT+CMGL=%d", &flag) == 1 && flag >= 0 && flag <= 4) {
		for (int i = 1; i <= MAX_MESSAGES; i++)
			if (m.messages[i].pdu != NULL && m.messages[i].stat == listed[flag])
				list_message("+CMGL", i, 1);
		ok();
	} else if (sscanf(upper, "AT+CMGR=%d", &index) == 1) {
		if (index < 1 || index > MAX_MESSAGES || m.messages[index].pdu == NULL)
			cms(321);
		else {
			list_message("+CMGR", index, 0);
			ok();
		}
	} else if (sscanf(upper, "AT+CMGD=%d,%d", &index, &flag) == 2 && flag >= 0 && flag <= 4) {
		for (int i = 1; i <= MAX_MESSAGES; i++)
			if (m.messages[i].pdu != NULL && (flag == 0 || m.messages[i].stat == listed[flag]))
				delete_message(i);
		ok();
	} else if (sscanf(upper, "AT+CMGD=%d", &index) == 1 && index >= 1 && index <= MAX_MESSAGES) {
		delete_message(index);
		ok();
	} else if (!strncmp(upper, "AT+CMGS=", 8)) {
		m.awaiting_pdu = 1;
		add("\r\n> ");
	} else
		error();
}

/* The PDU that follows AT+CMGS, ended by Ctrl-Z */
static void sms_pdu(const char *text)
{
	char pdu[512];
	size_t length = strcspn(text, "\r\n\x1a");
	m.awaiting_pdu = 0;
	snprintf(pdu, sizeof pdu, "%.*s", (int)length, text);
	if (length == 0 || length % 2 || strspn(pdu, "0123456789abcdefABCDEF") != length || !store_message(3, pdu)) {
		cms(304);
		return;
	}
	info("+CMGS: %d", ++m.message_reference);
	ok();
}

static void phonebook_commands(const char *command, const char *upper)
{
	char number[48], name[64];
	int first, last, index;

	if (!strcmp(upper, "AT+CPBS?")) {
		int used = 0;
		for (int i = 1; i <= MAX_ENTRIES; i++)
			used += m.entries[i].number[0] != '\0';
		info("+CPBS: \"%s\",%d,%d", m.memory, used, MAX_ENTRIES);
		ok();
	} else if (!strncmp(upper, "AT+CPBS=", 8)) {
		quoted(command, 1, m.memory, sizeof m.memory);
		ok();
	} else if (sscanf(upper, "AT+CPBR=%d,%d", &first, &last) == 2) {
		for (int i = first < 1 ? 1 : first; i <= last && i <= MAX_ENTRIES; i++)
			if (m.entries[i].number[0])
				info("+CPBR: %d,\"%s\",%d,\"%s\"", i, m.entries[i].number,
					m.entries[i].number[0] == '+' ? 145 : 129, m.entries[i].name);
		ok();
	} else if (!strncmp(upper, "AT+CPBW=", 8)) {
		index = atoi(command + 8);
		if (strchr(command, '"') == NULL) {
			if (index >= 1 && index <= MAX_ENTRIES)
				m.entries[index].number[0] = '\0';
			ok();
			return;
		}
		/* <index>,<number>,<type>,<text>: a number in another field is refused */
		const char *field = strchr(command, ',');
		if (field == NULL || field[1] != '"') {
			error();
			return;
		}
		for (int i = 1; index == 0 && i <= MAX_ENTRIES; i++)
			if (m.entries[i].number[0] == '\0')
				index = i;
		quoted(command, 1, number, sizeof number);
		quoted(command, 2, name, sizeof name);
		if (index < 1 || index > MAX_ENTRIES || number[0] == '\0') {
			cme(21);
			return;
		}
		copy(m.entries[index].number, sizeof m.entries[index].number, number);
		copy(m.entries[index].name, sizeof m.entries[index].name, name);
		ok();
	} else
		error();
}

static void operator_commands(const char *command, const char *upper)
{
	char name[64];

	if (!strcmp(upper, "AT+COPS=?")) {
		for (int i = 0; i < m.operator_count; i++)
			info("+COPS: %d,\"%s\",\"%s\",\"%s\"", i == m.current ? 2 : m.operators[i].stat,
				m.operators[i].name, m.operators[i].name, m.operators[i].numeric);
		ok();
	} else if (!strcmp(upper, "AT+COPS?")) {
		if (m.current >= 0)
			info("+COPS: %d,0,\"%s\",2", m.cops_mode, m.operators[m.current].name);
		else
			info("+COPS: %d", m.cops_mode);
		ok();
	} else if (!strcmp(upper, "AT+COPS=0")) {
		for (int i = 0; m.current < 0 && i < m.operator_count; i++)
			if (m.operators[i].stat == 1)
				m.current = i;
		m.cops_mode = 0;
		ok();
	} else if (!strncmp(upper, "AT+COPS=1,1,", 12)) {
		quoted(command, 1, name, sizeof name);
		int found = -1;
		for (int i = 0; i < m.operator_count; i++)
			if (!strcmp(m.operators[i].name, name))
				found = i;
		if (found < 0)
			cme(30);
		else if (m.operators[found].stat == 3)
			cme(32);
		else {
			if (m.current >= 0)
				m.operators[m.current].stat = 1;
			m.current = found;
			m.cops_mode = 1;
			ok();
		}
	} else
		error();
}

/* What the network offers as $NWRAT reports it, under the mode that is kept */
static int reported_rat(void)
{
	if (sim_state() != SIM_READY || m.current < 0)
		return 0;
	if (m.rat_mode == 1 && m.rat >= 1 && m.rat <= 3)
		return 4;
	if (m.rat_mode == 2 && m.rat >= 4 && m.rat <= 6)
		return 0;
	return m.rat;
}

static void answer(const char *command)
{
	char upper[1024];
	size_t length = strcspn(command, "\r\n");
	int mode, domain;

	if (length >= sizeof upper)
		length = sizeof upper - 1;
	for (size_t i = 0; i < length; i++)
		upper[i] = (char)toupper((unsigned char)command[i]);
	upper[length] = '\0';

	if (!strcmp(upper, "AT+GMI")) { info("%s", m.manufacturer); ok(); }
	else if (!strcmp(upper, "AT+GMM")) { info("%s", m.model); ok(); }
	else if (!strcmp(upper, "AT+GMR")) { info("%s", m.revision); ok(); }
	else if (!strcmp(upper, "AT+GSN")) { info("%s", m.imei); ok(); }
	else if (!strncmp(upper, "AT+CPIN", 7) || !strncmp(upper, "AT+CLCK=", 8) || !strncmp(upper, "AT+CPWD=", 8))
		sim_commands(command, upper);
	else if (!strncmp(upper, "AT+CMEE=", 8) || !strncmp(upper, "AT+CREG=", 8) || !strncmp(upper, "AT+CGREG=", 9))
		ok();
	else if (sscanf(upper, "AT$NWRAT=%d,%d", &mode, &domain) == 2) {
		m.rat_mode = mode;
		m.rat_domain = domain;
		ok();
	} else if (!strcmp(upper, "AT$NWRAT?")) {
		info("$NWRAT: %d,%d,%d", m.rat_mode, m.rat_domain, reported_rat());
		ok();
	} else if (!strncmp(upper, "AT+CGDCONT=", 11)) {
		quoted(command, 2, m.apn, sizeof m.apn);
		ok();
	} else if (!strncmp(upper, "AT+CPMS", 7) || !strncmp(upper, "AT+CMG", 6) || !strncmp(upper, "AT+CSMP", 7)
		|| !strncmp(upper, "AT+CSCA", 7) || !strncmp(upper, "AT+CPB", 6) || !strncmp(upper, "AT+COPS", 7)) {
		/* SMS, phonebook and operator commands need a SIM that is ready */
		switch (sim_state()) {
		case SIM_ABSENT: cme(10); break;
		case SIM_READY:
			if (!strncmp(upper, "AT+CPB", 6))
				phonebook_commands(command, upper);
			else if (!strncmp(upper, "AT+COPS", 7))
				operator_commands(command, upper);
			else
				sms_commands(command, upper);
			break;
		default: cme(11); break;
		}
	} else
		error();
}

void WriteToPort(const char *command, int timeout, char **response)
{
	(void)timeout;
	pthread_mutex_lock(&port);
	reply = malloc(1);
	reply[0] = '\0';
	reply_length = 0;
	if (!m.loaded)
		error();
	else if (m.awaiting_pdu)
		sms_pdu(command);
	else
		answer(command);
	free(*response);
	*response = reply;
	reply = NULL;
	pthread_mutex_unlock(&port);
}
