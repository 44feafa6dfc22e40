// Stand-in for the remote control server that the SelmeNex kiosk client talks to.
// The real server commands other machines and is not rebuilt here; this small
// Node program only lets the client's remote code run locally:
//   - socket.io 2.x (engine.io protocol 3, accepted by SocketIoClientDotNet 1.0.5)
//   - HTTP on the same port: GET /, GET /packages/test_package.zip, POST /api/v1/log/entries
//   - optional SSDP responder (UDP) answering M-SEARCH with LOCATION http://127.0.0.1:<port>/
// Everything binds to 127.0.0.1 only. One line per event is printed to stdout, prefixed "[remote]".
//
// Start:  cd stubs/remote-server && npm install && npm start
//    or:  node server.js --port 3400 --ssdp-port 3401 [--refuse] [--reset] [--test-active] [--html-log]
// Env (used when the flag is absent): REMOTE_PORT, SSDP_PORT.
// Defaults: port 3400, ssdp-port 0 (= no SSDP). Stop with Ctrl+C / SIGTERM.
'use strict';
const http = require('http');
const dgram = require('dgram');

const argv = process.argv.slice(2);
const flag = (name) => argv.includes('--' + name);
function opt(name, envName, def) {
  const i = argv.indexOf('--' + name);
  const v = i >= 0 ? argv[i + 1] : process.env[envName];
  const n = parseInt(v, 10);
  return Number.isNaN(n) ? def : n;
}
const PORT = opt('port', 'REMOTE_PORT', 3400);
const SSDP_PORT = opt('ssdp-port', 'SSDP_PORT', 0);
const HOST = '127.0.0.1';
const REFUSE = flag('refuse'), RESET = flag('reset'), TEST_ACTIVE = flag('test-active'), HTML_LOG = flag('html-log');
let actualPort = PORT;

function log(...parts) {
  const text = parts.map((p) => (typeof p === 'string' ? p : JSON.stringify(p))).join(' ');
  process.stdout.write('[remote] ' + text + '\n');
}
// Payloads may arrive as JSON strings or as objects.
function parse(v) {
  if (typeof v !== 'string') return v;
  const t = v.trim();
  if (!/^[[{"]/.test(t)) return v;
  try { return JSON.parse(t); } catch (e) { return v; }
}

// ---- test package zip, built in memory ("stored", no compression) ----
const CRC_TABLE = Array.from({ length: 256 }, (_, n) => {
  let c = n;
  for (let k = 0; k < 8; k++) c = c & 1 ? 0xedb88320 ^ (c >>> 1) : c >>> 1;
  return c >>> 0;
});
function crc32(buf) {
  let c = 0xffffffff;
  for (const b of buf) c = CRC_TABLE[(c ^ b) & 0xff] ^ (c >>> 8);
  return (c ^ 0xffffffff) >>> 0;
}
function buildZip(fileName, content) {
  const name = Buffer.from(fileName, 'utf8');
  const data = Buffer.from(content, 'utf8');
  const crc = crc32(data);
  const dosTime = 0, dosDate = (2024 - 1980) << 9 | 1 << 5 | 1; // 2024-01-01 00:00
  const local = Buffer.alloc(30);
  local.writeUInt32LE(0x04034b50, 0); local.writeUInt16LE(10, 4); local.writeUInt16LE(0, 6);
  local.writeUInt16LE(0, 8); local.writeUInt16LE(dosTime, 10); local.writeUInt16LE(dosDate, 12);
  local.writeUInt32LE(crc, 14); local.writeUInt32LE(data.length, 18); local.writeUInt32LE(data.length, 22);
  local.writeUInt16LE(name.length, 26); local.writeUInt16LE(0, 28);
  const central = Buffer.alloc(46);
  central.writeUInt32LE(0x02014b50, 0); central.writeUInt16LE(20, 4); central.writeUInt16LE(10, 6);
  central.writeUInt16LE(0, 8); central.writeUInt16LE(0, 10); central.writeUInt16LE(dosTime, 12);
  central.writeUInt16LE(dosDate, 14); central.writeUInt32LE(crc, 16); central.writeUInt32LE(data.length, 20);
  central.writeUInt32LE(data.length, 24); central.writeUInt16LE(name.length, 28);
  // extra len, comment len, disk start, internal attrs, external attrs, local header offset: all 0
  const cdOffset = local.length + name.length + data.length;
  const cdSize = central.length + name.length;
  const end = Buffer.alloc(22);
  end.writeUInt32LE(0x06054b50, 0); end.writeUInt16LE(1, 8); end.writeUInt16LE(1, 10);
  end.writeUInt32LE(cdSize, 12); end.writeUInt32LE(cdOffset, 16);
  return Buffer.concat([local, name, data, central, name, end]);
}
const ZIP = buildZip('index.html',
  '<!DOCTYPE html>\n<html><head><title>Test package</title></head><body><h1>Test package</h1></body></html>\n');
const INDEX = '<!DOCTYPE html>\n<html><head><title>Remote stand-in</title></head><body>SelmeNex remote server stand-in</body></html>\n';

// ---- HTTP ----
const server = http.createServer((req, res) => {
  const url = req.url.split('?')[0];
  if (req.method === 'GET' && url === '/packages/test_package.zip') {
    log('http', req.method, req.url, '->', ZIP.length + ' bytes zip');
    res.writeHead(200, { 'Content-Type': 'application/zip', 'Content-Length': ZIP.length });
    return res.end(ZIP);
  }
  if (req.method === 'POST' && url === '/api/v1/log/entries') {
    const chunks = [];
    req.on('data', (c) => chunks.push(c));
    req.on('end', () => {
      const body = Buffer.concat(chunks).toString('utf8');
      log('http', req.method, req.url, 'body:', parse(body));
      if (HTML_LOG) {
        res.writeHead(200, { 'Content-Type': 'text/html' });
        return res.end('<!DOCTYPE html>\n<html><body>Not Found</body></html>');
      }
      res.writeHead(200, { 'Content-Type': 'application/json' });
      res.end(JSON.stringify({ received: true }));
    });
    return;
  }
  if (req.method === 'GET' && url === '/') {
    log('http', req.method, req.url);
    res.writeHead(200, { 'Content-Type': 'text/html' });
    return res.end(INDEX);
  }
  log('http', req.method, req.url, '-> 404');
  res.writeHead(404, { 'Content-Type': 'text/plain' });
  res.end('not found');
});

// ---- Socket.IO ----
const io = require('socket.io')(server, { serveClient: false });
const KNOWN = new Set(['pair', 'testIsActive', 'msg']);

io.on('connection', (socket) => {
  log('connect', socket.id);

  // Catch-all: events without a handler are printed and acked with { ok: true }.
  const onevent = socket.onevent;
  socket.onevent = function (packet) {
    const [name, ...args] = packet.data || [];
    if (KNOWN.has(name)) return onevent.call(this, packet);
    log('event', name, args.map(parse));
    if (packet.id != null) this.ack(packet.id)({ ok: true });
  };

  const emitWithAck = (name, payload, then) => {
    log('emit', name, payload);
    socket.emit(name, payload, (...answer) => {
      log('ack', name, answer.map(parse));
      if (then) then();
    });
  };

  socket.on('pair', (req, ack) => {
    const accepted = !REFUSE;
    log('pair', parse(req), '-> accepted:', accepted);
    if (typeof ack === 'function') ack({ accepted });
    if (!accepted) return;
    setTimeout(() => {
      const pkg = { Id: 'pkg-1', TestPackageUrl: '/packages/test_package.zip', Password: '',
        StartUrl: `http://127.0.0.1:${actualPort}/`, ShouldClean: false };
      emitWithAck('testPackage', pkg, () =>
        emitWithAck('lockdown', { Unlock: false }, () =>
          emitWithAck('secondaryRemote', { IpAddress: '127.0.0.1', IsPromoted: false }, () => {
            if (RESET) emitWithAck('reset', {});
          })));
    }, 300);
  });

  socket.on('testIsActive', (...args) => {
    const ack = typeof args[args.length - 1] === 'function' ? args.pop() : null;
    log('testIsActive', args.map(parse), '->', TEST_ACTIVE);
    if (ack) ack(TEST_ACTIVE);
  });

  socket.on('msg', (m, ack) => {
    const msg = parse(m) || {};
    log('msg', msg);
    if (typeof ack === 'function') ack({ ok: true, action: msg.action });
  });

  socket.on('disconnect', (reason) => log('disconnect', socket.id, reason));
});

server.listen(PORT, HOST, () => {
  actualPort = server.address().port;
  log(`listening http+socket.io on http://${HOST}:${actualPort}/`,
    `(refuse=${REFUSE} reset=${RESET} test-active=${TEST_ACTIVE} html-log=${HTML_LOG})`);
});

// ---- SSDP ----
let udp = null;
if (SSDP_PORT > 0) {
  udp = dgram.createSocket('udp4');
  udp.on('message', (buf, rinfo) => {
    const text = buf.toString('utf8');
    if (!text.startsWith('M-SEARCH * HTTP/1.1')) return;
    const m = /^ST:\s*(.*)$/im.exec(text);
    const st = m ? m[1].trim() : 'ssdp:all';
    log('ssdp M-SEARCH from', `${rinfo.address}:${rinfo.port}`, 'ST:', st);
    const reply = 'HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\n' +
      `ST: ${st}\r\nUSN: uuid:selmenex-remote-stand-in::${st}\r\n` +
      `LOCATION: http://127.0.0.1:${actualPort}/\r\n\r\n`;
    udp.send(reply, rinfo.port, rinfo.address);
  });
  udp.on('error', (e) => log('ssdp error', e.message));
  udp.bind(SSDP_PORT, HOST, () => log(`listening ssdp on udp ${HOST}:${udp.address().port}`));
}

function shutdown(sig) {
  log('shutdown', sig);
  if (udp) udp.close();
  io.close(); // also closes the HTTP server
  if (server.closeAllConnections) server.closeAllConnections();
  server.once('close', () => process.exit(0));
  setTimeout(() => process.exit(0), 1000).unref();
}
process.on('SIGINT', () => shutdown('SIGINT'));
process.on('SIGTERM', () => shutdown('SIGTERM'));
