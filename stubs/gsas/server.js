// Stand-in for the orbit calculation server (GSAS) that GSAS.Post asks for the next passes.
// Usage: node server.js PORT. It listens on 127.0.0.1 only, propagates the posted two-line
// elements with satellite.js (SGP4/SDP4) for the posted station, and answers the passes that
// begin within opCalcRange hours from now, in the HTML that GSAS.Extract and PassInfo.Parse read.
import http from 'node:http';
import * as satellite from 'satellite.js';

const pad = (n, width = 2) => String(n).padStart(width, '0');
const degrees = (radians) => radians * 180 / Math.PI;

// "2026/12/15 (UTC+0) 06:16:31 06:25:10 06:34:02 00:17:31 033 110 152 41.2", times at the offset.
function row(pass, gmt) {
	const at = (t) => new Date(t + gmt * 3600e3);
	const time = (d) => pad(d.getUTCHours()) + ':' + pad(d.getUTCMinutes()) + ':' + pad(d.getUTCSeconds());
	const azimuth = (a) => pad(Math.round(degrees(a)) % 360, 3);
	const aos = at(pass.aos);
	return aos.getUTCFullYear() + '/' + pad(aos.getUTCMonth() + 1) + '/' + pad(aos.getUTCDate())
		+ ' (UTC' + (gmt < 0 ? '' : '+') + gmt + ') ' + time(aos) + ' ' + time(at(pass.mel)) + ' '
		+ time(at(pass.los)) + ' ' + time(new Date(pass.los - pass.aos)) + ' ' + azimuth(pass.aosAz) + ' '
		+ azimuth(pass.melAz) + ' ' + azimuth(pass.losAz) + ' ' + degrees(pass.el).toFixed(1);
}

function predict(form, now) {
	const satrec = satellite.twoline2satrec(form.get('textfieldNASA2-line2'), form.get('textfieldNASA2-line3'));
	const station = {
		longitude: satellite.degreesToRadians(Number(form.get('textfieldLocationLongitude'))),
		latitude: satellite.degreesToRadians(Number(form.get('textfieldLocationLatitude'))),
		height: Number(form.get('textfieldLocationAltitude')) / 1000,
	};
	const look = (t) => {
		const date = new Date(t);
		const eci = satellite.propagate(satrec, date);
		return satellite.ecfToLookAngles(station, satellite.eciToEcf(eci.position, satellite.gstime(date)));
	};
	const start = Math.ceil(now / 1000) * 1000;
	const end = start + Number(form.get('opCalcRange')) * 3600e3;
	const rows = [];
	// Counted as up before the start: a pass already under way then did not begin in the range.
	let up = true, pass = null;
	for (let t = start; t <= end || pass; t += 1000) {
		const a = look(t);
		if (a.elevation > 0 && !up) {
			pass = { aos: t, aosAz: a.azimuth, mel: t, melAz: a.azimuth, el: a.elevation };
		} else if (a.elevation > 0 && pass && a.elevation > pass.el) {
			Object.assign(pass, { mel: t, melAz: a.azimuth, el: a.elevation });
		} else if (a.elevation <= 0 && pass) {
			Object.assign(pass, { los: t, losAz: a.azimuth });
			rows.push(row(pass, Number(form.get('textfieldLocationGMT'))));
			pass = null;
		}
		up = a.elevation > 0;
	}
	return rows;
}

http.createServer((req, res) => {
	let body = '';
	req.on('data', (chunk) => { body += chunk; });
	req.on('end', () => {
		try {
			const rows = predict(new URLSearchParams(body), Date.now());
			res.writeHead(200, { 'Content-Type': 'text/html; charset=Shift_JIS' });
			res.end("<html><body>\n<div id='orbitalprediction'>\n" + rows.map((r) => r + '<br>').join('')
				+ '\n</div>\n</body></html>\n');
		} catch (e) {
			res.writeHead(400, { 'Content-Type': 'text/plain' });
			res.end(String(e) + '\n');
		}
	});
}).listen(Number(process.argv[2]), '127.0.0.1', () => console.log('listening'));
