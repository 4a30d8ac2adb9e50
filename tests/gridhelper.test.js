// Drives the example page, served by Mono's ASP.NET behind nginx (example/start.sh), in Debian's Chromium.
const { test, before, after } = require('node:test');
const assert = require('node:assert');
const { spawn } = require('node:child_process');
const fs = require('node:fs');
const path = require('node:path');
const { chromium } = require('playwright-core');

const root = path.join(__dirname, '..');
const emptyListPage = path.join(root, 'example', 'EmptyList.aspx');
let server, browser, base;

before(async () => {
  fs.copyFileSync(path.join(__dirname, 'EmptyList.aspx'), emptyListPage);
  server = spawn('bash', ['example/start.sh', '8090'], { cwd: root, detached: true, stdio: ['ignore', 'pipe', 'inherit'] });
  base = await new Promise((resolve, reject) => {
    server.stdout.on('data', (d) => resolve(String(d).trim().replace(/Default\.aspx$/, '')));
    server.on('exit', (code) => reject(new Error('example/start.sh exited with ' + code)));
  });
  browser = await chromium.launch({ executablePath: '/usr/bin/chromium', headless: true,
    args: ['--no-sandbox', '--disable-gpu', '--disable-background-networking', '--disable-component-update', '--disable-sync'] });
});

after(async () => {
  if (browser) await browser.close();
  if (server) process.kill(-server.pid);
  fs.rmSync(emptyListPage, { force: true });
});

async function open(page = 'Default.aspx') {
  const tab = await browser.newPage({ viewport: { width: 1000, height: 700 } });
  tab.alerts = [];
  tab.on('dialog', (d) => { tab.alerts.push(d.message()); d.accept(); });
  const response = await tab.goto(base + page);
  tab.html = await response.text();
  return tab;
}

// Scrolls the window and waits until the page's own scroll handlers have run.
function scroll(tab, x, y) {
  return tab.evaluate(([x, y]) => new Promise((resolve) => {
    addEventListener('scroll', () => setTimeout(resolve, 0), { once: true });
    scrollTo(x, y);
  }), [x, y]);
}

// Where a grid stands on the page, and what its pinned copy shows (null before there is one).
function state(tab, gridId) {
  return tab.evaluate((gridId) => {
    const grid = $('#' + gridId);
    const frozen = document.getElementById(grid.attr('freeze_id') + '_frozen');
    const result = { top: grid.offset().top, bottom: grid.offset().top + grid.outerHeight(),
      left: grid[0].getBoundingClientRect().left, width: grid[0].getBoundingClientRect().width, frozen: null };
    if (frozen) {
      const header = $(frozen).find('tr:has(th)');
      result.frozen = { id: frozen.id, display: frozen.style.display, top: frozen.style.top,
        left: frozen.getBoundingClientRect().left, tableWidth: $(frozen).children('table')[0].style.width,
        headerClass: header.attr('class'), headerText: header.text().replace(/\s+/g, ' ').trim(),
        dataRowsHidden: $(frozen).find('tr:has(td)').toArray().every((tr) => tr.style.visibility == 'hidden') };
    }
    return result;
  }, gridId);
}

test('the shared script once, one ready script per grid class', async () => {
  const count = (tab, text) => tab.html.split(text).length - 1;
  const tab = await open();
  assert.strictEqual(count(tab, 'function HandleScroll('), 1);
  assert.strictEqual(count(tab, "var tableCssClass = 'orders';"), 1);
  assert.strictEqual(count(tab, "var tableCssClass = 'stock';"), 1);
  await tab.close();

  const empty = await open('EmptyList.aspx');
  assert.deepStrictEqual([count(empty, 'function HandleScroll('), count(empty, 'var tableCssClass =')], [1, 0]);
  assert.deepStrictEqual(await empty.evaluate(() => [typeof HandleScroll, typeof CloneTable, typeof SyncTableSize]),
    ['function', 'function', 'function']);
  await empty.close();
});

test('each grid pins its own header copy while the window is below its header row', async () => {
  const tab = await open();
  await scroll(tab, 0, 10);
  for (let round = 0; round < 5; round++) { // every grid gets a new freeze_id in one scroll event
    const ids = await tab.evaluate(() => {
      $('table').removeAttr('freeze_id');
      $(window).triggerHandler('scroll');
      return $('table').map(function () { return $(this).attr('freeze_id'); }).get();
    });
    assert.strictEqual(new Set(ids).size, 3, 'freeze_id ' + ids);
  }
  const orders1 = await state(tab, 'gridOrders1');
  await scroll(tab, 0, orders1.top + 200);
  const pinned1 = (await state(tab, 'gridOrders1')).frozen;
  assert.deepStrictEqual([pinned1.display, pinned1.top, pinned1.headerText, pinned1.dataRowsHidden], ['', '0px', 'NumberNameQuantity', true]);

  const orders2 = await state(tab, 'gridOrders2');
  await scroll(tab, 0, orders2.top + 200);
  const pinned2 = (await state(tab, 'gridOrders2')).frozen;
  assert.deepStrictEqual([pinned2.display, pinned2.top], ['', '0px']);
  assert.strictEqual((await state(tab, 'gridOrders1')).frozen.display, 'none');

  const stock = await state(tab, 'gridStock');
  await scroll(tab, 0, stock.top + 200);
  const pinned3 = (await state(tab, 'gridStock')).frozen;
  assert.deepStrictEqual([pinned3.display, pinned3.top], ['', '40px']);

  await scroll(tab, 0, orders1.top + 200);
  await scroll(tab, 0, orders1.bottom + 10);
  assert.strictEqual((await state(tab, 'gridOrders1')).frozen.display, 'none');
  await scroll(tab, 0, orders1.top + 200);
  await scroll(tab, 0, 0);
  assert.strictEqual((await state(tab, 'gridOrders1')).frozen.display, 'none');
  await tab.close();
});

test('the pinned header row gets HeaderRowOutOfSight_CssClass only when one is set', async () => {
  const tab = await open();
  await scroll(tab, 0, (await state(tab, 'gridOrders1')).top + 200);
  assert.strictEqual((await state(tab, 'gridOrders1')).frozen.headerClass, 'orders-header pinned');
  await scroll(tab, 0, (await state(tab, 'gridStock')).top + 200);
  assert.strictEqual((await state(tab, 'gridStock')).frozen.headerClass, 'stock-header');
  await tab.close();
});

test('the pinned copy follows sideways scrolling and takes the grid width on resize', async () => {
  const tab = await open();
  const top = (await state(tab, 'gridOrders1')).top + 200;
  await scroll(tab, 0, top);
  await scroll(tab, 150, top);
  const before = await state(tab, 'gridOrders1');
  assert.strictEqual(before.frozen.left, before.left);
  assert.ok(before.left < 0);

  const resized = tab.evaluate(() => new Promise((resolve) => $(window).one('resize', () => setTimeout(resolve, 0))));
  await tab.setViewportSize({ width: 1600, height: 700 });
  await resized;
  const grid = await state(tab, 'gridOrders1');
  assert.ok(grid.width > before.width);
  assert.ok(Math.abs(parseFloat(grid.frozen.tableWidth) - grid.width) < 1, grid.frozen.tableWidth + ' against ' + grid.width);
  assert.strictEqual(grid.frozen.left, grid.left);
  await tab.close();
});

test('the freeze icon swaps on hover and stops freezing when clicked', async () => {
  const tab = await open();
  const grid = await state(tab, 'gridOrders1');
  await scroll(tab, 0, grid.top + 200);
  const icon = tab.locator('[id="' + (await state(tab, 'gridOrders1')).frozen.id + '"] tr th:last-child #imgFreezeIcon');
  assert.strictEqual(await icon.getAttribute('src'), 'Images/icon_freeze_inactive.png');
  assert.strictEqual(await icon.getAttribute('alt'), await icon.getAttribute('title'));
  assert.match(await icon.getAttribute('title'), /^Header Row is freezing on top/);
  assert.strictEqual(await icon.evaluate((img) => img.complete && img.naturalWidth), 16);
  await icon.hover();
  assert.strictEqual(await icon.getAttribute('src'), 'Images/icon_freeze.png');
  await tab.mouse.move(500, 500);
  assert.strictEqual(await icon.getAttribute('src'), 'Images/icon_freeze_inactive.png');

  await icon.click();
  assert.deepStrictEqual(tab.alerts, ['Grid Header Row freezing has stopped.']);
  assert.strictEqual((await state(tab, 'gridOrders1')).frozen.display, 'none');
  await scroll(tab, 0, grid.top + 400);
  assert.strictEqual((await state(tab, 'gridOrders1')).frozen.display, 'none');

  await scroll(tab, 0, (await state(tab, 'gridStock')).top + 200);
  assert.strictEqual(await tab.locator('[id="' + (await state(tab, 'gridStock')).frozen.id + '"] img').count(), 0);
  await tab.close();
});
